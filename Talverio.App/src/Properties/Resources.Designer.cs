namespace Talverio.App.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the tray icons in Resources.resx.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Talverio.App.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon active {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("active")));
            }
        }

        internal static global::System.Drawing.Icon disabled {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("disabled")));
            }
        }

        internal static global::System.Drawing.Icon error {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("error")));
            }
        }

        internal static global::System.Drawing.Icon p1 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p1")));
            }
        }

        internal static global::System.Drawing.Icon p2 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p2")));
            }
        }

        internal static global::System.Drawing.Icon p3 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p3")));
            }
        }

        internal static global::System.Drawing.Icon p4 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p4")));
            }
        }

        internal static global::System.Drawing.Icon p5 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p5")));
            }
        }

        internal static global::System.Drawing.Icon p6 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p6")));
            }
        }

        internal static global::System.Drawing.Icon p7 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p7")));
            }
        }

        internal static global::System.Drawing.Icon p8 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p8")));
            }
        }

        internal static global::System.Drawing.Icon p9 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p9")));
            }
        }

        internal static global::System.Drawing.Icon p10 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p10")));
            }
        }

        internal static global::System.Drawing.Icon p11 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p11")));
            }
        }

        internal static global::System.Drawing.Icon p12 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("p12")));
            }
        }
    }
}
