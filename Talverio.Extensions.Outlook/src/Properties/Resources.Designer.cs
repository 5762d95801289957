namespace Talverio.Extensions.Outlook.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the ribbon images and the mail link schemas in
    ///   Resources.resx.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Talverio.Extensions.Outlook.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Bitmap settings {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("settings")));
            }
        }
        
        internal static global::System.Drawing.Bitmap _64 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("64")));
            }
        }
        
        /// <summary>{0} is the label, {1} the items.</summary>
        internal static string schema_html_attachList {
            get {
                return ResourceManager.GetString("schema_html_attachList");
            }
        }
        
        /// <summary>{0} is the drop URL, {1} the name.</summary>
        internal static string schema_html_attachListItem {
            get {
                return ResourceManager.GetString("schema_html_attachListItem");
            }
        }
        
        internal static string schema_plain_attachList {
            get {
                return ResourceManager.GetString("schema_plain_attachList");
            }
        }
        
        internal static string schema_plain_attachListItem {
            get {
                return ResourceManager.GetString("schema_plain_attachListItem");
            }
        }
    }
}
