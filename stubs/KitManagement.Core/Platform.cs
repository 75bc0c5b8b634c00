// Stand-in for KitManagement.Core.Platform, the toolset's description of an installed platform kit.
namespace KitManagement.Core
{
    /// <summary>
    /// One installed platform kit.
    /// </summary>
    public class Platform
    {
        /// <summary>
        /// The kit's name, which is the name of its folder, such as "1.0.4".
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// True for the kit that is offered first: the newest one installed.
        /// </summary>
        public bool IsDefault { get; set; }
    }
}
