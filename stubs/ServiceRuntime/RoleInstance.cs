// A plain stand-in for the Azure SDK 1.x role instance, part of the RoleEnvironment stand-in.
namespace Microsoft.WindowsAzure.ServiceRuntime
{
    /// <summary>
    /// One running instance of a role.
    /// </summary>
    public class RoleInstance
    {
        internal RoleInstance(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }
}
