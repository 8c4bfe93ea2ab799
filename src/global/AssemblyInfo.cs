using System.Reflection;

namespace DoNotSpy78.global
{
    internal class AssemblyInfo
    {
        #region Public Variables

        // written as the Version of the settings XML
        public string AssemblyVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        #endregion
    }
}
