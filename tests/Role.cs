using System;
using System.Collections.Generic;

namespace CloudTrace.Tests
{
    /// <summary>
    /// Puts the process inside an Azure role, as the RoleEnvironment stand-in sees it, until disposed.
    /// </summary>
    internal sealed class Role : IDisposable
    {
        private readonly List<string> names = new List<string> { "ROLE_DEPLOYMENT_ID" };

        public Role(params string[] settings)
        {
            // LogMessage takes its deployment id once per process; the other tests expect the one
            // outside a role.
            new LogMessage();
            Environment.SetEnvironmentVariable("ROLE_DEPLOYMENT_ID", "deployment1");
            for (int i = 0; i < settings.Length; i += 2)
            {
                names.Add("ROLE_SETTING_" + settings[i]);
                Environment.SetEnvironmentVariable("ROLE_SETTING_" + settings[i], settings[i + 1]);
            }
        }

        public void Dispose()
        {
            names.ForEach(name => Environment.SetEnvironmentVariable(name, null));
        }
    }
}
