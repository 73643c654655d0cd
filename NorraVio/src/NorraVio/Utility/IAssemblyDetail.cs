using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace NorraVio.Utility
{
    /// <summary>
    /// Derive from this class to obtain basic information
    /// about the VersionInfo component of the assembly.
    /// </summary>
    public interface IAssemblyDetail
    {
        Assembly CurrentAssembly { get; set; }

        string ShortName {get;}
        string FullName { get; }
        string Version { get; }
        string Description { get; }
        string Copyright { get; }

        /// <summary>
        /// Header text for the assembly, shown alongside the other version details.
        /// </summary>
        string Header { get;}
    }
}
