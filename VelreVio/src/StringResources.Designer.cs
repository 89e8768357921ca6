namespace VelreVio {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class StringResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelreVio.StringResources", typeof(StringResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Formats:.
        /// </summary>
        internal static string AddressFormats {
            get {
                return ResourceManager.GetString("AddressFormats", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All labels (*.label)|*.label|All files (*.*)|*.*.
        /// </summary>
        internal static string AllLabels {
            get {
                return ResourceManager.GetString("AllLabels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Both Rolls.
        /// </summary>
        internal static string BothRolls {
            get {
                return ResourceManager.GetString("BothRolls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter the new name:.
        /// </summary>
        internal static string EnterNewName {
            get {
                return ResourceManager.GetString("EnterNewName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid DLS label file.
        /// </summary>
        internal static string InvalidLabelFile {
            get {
                return ResourceManager.GetString("InvalidLabelFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The printer you selected does not work well with this label. Select another printer.
        /// </summary>
        internal static string LabelMismatchPrinter {
            get {
                return ResourceManager.GetString("LabelMismatchPrinter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Left Roll.
        /// </summary>
        internal static string LeftRoll {
            get {
                return ResourceManager.GetString("LeftRoll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to More label files....
        /// </summary>
        internal static string MoreLabelFiles {
            get {
                return ResourceManager.GetString("MoreLabelFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Help is not available for this dialog box..
        /// </summary>
        internal static string NoHelpTopic {
            get {
                return ResourceManager.GetString("NoHelpTopic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Offline.
        /// </summary>
        internal static string OfflinePrinterStatus {
            get {
                return ResourceManager.GetString("OfflinePrinterStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Options:.
        /// </summary>
        internal static string Options {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer mismatch: The selected printer does not work well with the selected label..
        /// </summary>
        internal static string PrinterMismatchLabel {
            get {
                return ResourceManager.GetString("PrinterMismatchLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer mismatch: The selected printer does not work well with the selected label layout..
        /// </summary>
        internal static string PrinterMismatchLabel_SelectLayout {
            get {
                return ResourceManager.GetString("PrinterMismatchLabel_SelectLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer:.
        /// </summary>
        internal static string PrinterName {
            get {
                return ResourceManager.GetString("PrinterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer is offline..
        /// </summary>
        internal static string PrinterOffline {
            get {
                return ResourceManager.GetString("PrinterOffline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer required. You must select a printer.
        /// </summary>
        internal static string PrinterRequired {
            get {
                return ResourceManager.GetString("PrinterRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer:
        ///
        ///The printer configuration is not valid. Select a printer.
        /// </summary>
        internal static string PrintError_Config {
            get {
                return ResourceManager.GetString("PrintError_Config", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer:
        /// ///The label format configuration is not valid. Select a label..
        /// </summary>
        internal static string PrintError_LabelFile {
            get {
                return ResourceManager.GetString("PrintError_LabelFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The printer is not available..
        /// </summary>
        internal static string PrinterUnavailable {
            get {
                return ResourceManager.GetString("PrinterUnavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Right Roll.
        /// </summary>
        internal static string RightRoll {
            get {
                return ResourceManager.GetString("RightRoll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select another printer.
        /// </summary>
        internal static string SelectAnotherPrinter {
            get {
                return ResourceManager.GetString("SelectAnotherPrinter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Label:.
        /// </summary>
        internal static string SelectLabel {
            get {
                return ResourceManager.GetString("SelectLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Tray.
        /// </summary>
        internal static string SelectPrinterTray {
            get {
                return ResourceManager.GetString("SelectPrinterTray", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can&apos;t print %s.  %s is not a currently supported file format..
        /// </summary>
        internal static string UnsupportedFileFormat {
            get {
                return ResourceManager.GetString("UnsupportedFileFormat", resourceCulture);
            }
        }
    }
}
