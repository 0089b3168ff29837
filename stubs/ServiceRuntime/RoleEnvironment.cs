// A plain stand-in for the Azure role host of the Azure SDK 1.x, which does not run here. The
// process counts as inside a role when the environment variable ROLE_DEPLOYMENT_ID is set; the
// role's settings are the variables ROLE_SETTING_<name>.
using System;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    /// <summary>
    /// The role the process runs in, if any.
    /// </summary>
    public static class RoleEnvironment
    {
        public static bool IsAvailable
        {
            get { return DeploymentId != null; }
        }

        public static string DeploymentId
        {
            get { return Environment.GetEnvironmentVariable("ROLE_DEPLOYMENT_ID"); }
        }

        public static RoleInstance CurrentRoleInstance
        {
            get { return new RoleInstance(Environment.GetEnvironmentVariable("ROLE_INSTANCE_ID")); }
        }

        /// <summary>
        /// Returns the role's setting of that name; throws outside a role or when it has no such setting.
        /// </summary>
        public static string GetConfigurationSettingValue(string configurationSettingName)
        {
            string value = IsAvailable ? Environment.GetEnvironmentVariable("ROLE_SETTING_" + configurationSettingName) : null;
            if (value == null)
            {
                throw new InvalidOperationException("No role configuration setting " + configurationSettingName);
            }
            return value;
        }
    }
}
