/*
 * Static WPF helpers. The design-mode flag is computed once in the static constructor. An
 * ImageSource is turned into an Icon through the application resource stream. Dispatcher selection
 * prefers the Application's dispatcher, and the entry assembly's folder is exposed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using Icon = System.Drawing.Icon;

namespace NorraVio.Utility
{
    /// <summary>
    /// A base class for miscellaneous helper functions.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// A shared lock object for callers. Nothing in this class locks on it.
        /// </summary>
        public static readonly object SyncRoot = new object();
        
        static readonly bool _IsDesignMode;
        public static bool IsDesignMode
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return _IsDesignMode;
            }
        }

        public static Icon ToIcon ( this ImageSource imageSource )
        {
            if ( imageSource == null )
                return null;

            // The ImageSource's string form is used as the resource URI, so it has to resolve
            // through Application.GetResourceStream. The stream is disposed once the Icon
            // constructor returns.
            using ( Stream stream = Application.GetResourceStream ( new Uri ( imageSource.ToString() ) ).Stream )
                return new System.Drawing.Icon ( stream );
        }

        /// <summary>
        /// Gets static dispatcher.<br />
        /// If an Application exists, its Dispatcher is used; otherwise the Current Dispatcher.
        /// </summary>
        /// <returns>The dispatcher needed.</returns>
        public static Dispatcher GetDispatcher()
        {
            // Preferring the Application's dispatcher lets calls from worker threads marshal onto
            // the UI thread. Without an Application, CurrentDispatcher returns the calling
            // thread's dispatcher.
            if ( Application.Current != null )
            {
                return Application.Current.Dispatcher;
            }

            return Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Gets dynamic dispatcher based on the source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The dispatcher needed.</returns>
        public static Dispatcher GetDispatcher ( this DispatcherObject source )
        {
            // The Application's dispatcher takes priority, so the source's own dispatcher is only
            // used when no Application exists.
            if ( Application.Current != null )
            {
                return Application.Current.Dispatcher;
            }

            if ( source.Dispatcher != null )
            {
                return source.Dispatcher;
            }
            return Dispatcher.CurrentDispatcher;
        }

        public static string ApplicationDirectory
        {
            get
            {
                // Gives the folder that holds the entry assembly's file.
                return Path.GetDirectoryName ( Assembly.GetEntryAssembly ().Location );
            }
        }

        static Util ()
        {
            // Reads the default metadata value of IsInDesignMode for FrameworkElement once, the
            // first time Util is used. After that, IsDesignMode returns the stored value.
            _IsDesignMode = (bool) DependencyPropertyDescriptor.FromProperty ( DesignerProperties.IsInDesignModeProperty, typeof ( FrameworkElement ) ).Metadata.DefaultValue;
        }

    }
}
