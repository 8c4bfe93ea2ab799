/*
 * Declares an empty repository class for registry settings, with no members.
 */
using DoNotSpy78.model;

namespace DoNotSpy78.repository
{
    internal class RegistrySettingRepository
    {
    }
}
