using System;
using System.Reflection;

namespace NorraVio.Utility
{
    public class AssemblyDetail : IAssemblyDetail
    {
        private Assembly _CurrentAssembly;

        #region Constructors
        /// <summary>
        /// This constructor can only be called from inside the class. It leaves the assembly unset,
        /// so every string property returns empty until CurrentAssembly is assigned.
        /// </summary>
        AssemblyDetail()
        {
            _CurrentAssembly = null;
        }

        public AssemblyDetail ( Assembly assembly )
        {
            _CurrentAssembly = assembly;
        }
        #endregion

        #region IAssemblyDetail Implementation
        public virtual System.Reflection.Assembly CurrentAssembly
        {
            get
            {
                return _CurrentAssembly;
            }
            set
            {
                _CurrentAssembly = value;
            }
        }

        public virtual string ShortName
        {
            get
            {
                // The same null check guards every metadata property, so an instance without an
                // assembly never throws here.
                if(_CurrentAssembly == null)
                    return String.Empty;
                
                return _CurrentAssembly.GetName().Name;
            }
        }

        public virtual string FullName
        {
            get
            {
                if(_CurrentAssembly == null)
                    return String.Empty;

                return _CurrentAssembly.GetName().FullName;
            }
        }

        public virtual string Version
        {
            get
            {
                if(_CurrentAssembly == null)
                    return String.Empty;

                return _CurrentAssembly.GetName().Version.ToString();
            }
        }
        
        public virtual string Description
        {
            get
            {
                if(_CurrentAssembly != null)
                {
                    // Passing false means only attributes on the assembly itself are read. When
                    // several are present, the first one in the returned array is used.
                    object[] attributes = _CurrentAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                    
                    if(attributes.Length > 0)
                        return ((AssemblyDescriptionAttribute)attributes[0]).Description;
                }
                
                // Returned both when there is no assembly and when the assembly lacks the
                // attribute.
                return String.Empty;
            }
        }

        public virtual string Copyright
        {
            get
            {
                if(_CurrentAssembly != null)
                {
                    object[] attributes = _CurrentAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                    
                    if(attributes.Length > 0)
                        return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                }
                
                return String.Empty;
            }
        }

        public virtual string Header
        {
            get
            {
                return String.Format
                (
                    "{0}" + Environment.NewLine +
                    "{1} - Version {2}" + Environment.NewLine +
                    "  {3}" + Environment.NewLine,
                    Copyright,
                    ShortName,
                    Version,
                    Description
                );
            }
        }

        #endregion
    }
}
