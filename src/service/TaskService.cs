/*
 * Declares an empty service class, TaskService, with no members.
 */
namespace DoNotSpy78.service
{
    internal class TaskService
    {
    }
}
