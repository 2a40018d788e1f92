namespace MelneLor.Properties {
    /// <summary>
    ///   用於查詢當地語系化字串等的強類型資源類別。
    /// </summary>
    // 這個類別是自動產生的，利用類似 StronglyTypedResourceBuilder
    // 的工具，透過 ResGen 或 Visual Studio 這類工具。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
    // (利用 /str 選項)，或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MelneLor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫目前執行緒的 CurrentUICulture 屬性，對象是
        ///   使用這個強類型資源類別的所有資源查閱。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string BtnExit {
            get {
                return ResourceManager.GetString("BtnExit", resourceCulture);
            }
        }
        
        public static string BtnOk {
            get {
                return ResourceManager.GetString("BtnOk", resourceCulture);
            }
        }
        
        public static string MsgPortChanged {
            get {
                return ResourceManager.GetString("MsgPortChanged", resourceCulture);
            }
        }
        
        public static string MsgTrialExpired {
            get {
                return ResourceManager.GetString("MsgTrialExpired", resourceCulture);
            }
        }
        
        public static string RatingStaff {
            get {
                return ResourceManager.GetString("RatingStaff", resourceCulture);
            }
        }
        
        public static string RatingStaffId {
            get {
                return ResourceManager.GetString("RatingStaffId", resourceCulture);
            }
        }
        
        public static string RatingStaffTitle {
            get {
                return ResourceManager.GetString("RatingStaffTitle", resourceCulture);
            }
        }
        
        public static string RatingText {
            get {
                return ResourceManager.GetString("RatingText", resourceCulture);
            }
        }
        
        public static string RatingTitle {
            get {
                return ResourceManager.GetString("RatingTitle", resourceCulture);
            }
        }
        
        public static string SettingLogLevel {
            get {
                return ResourceManager.GetString("SettingLogLevel", resourceCulture);
            }
        }
        
        public static string SettingPortNumber {
            get {
                return ResourceManager.GetString("SettingPortNumber", resourceCulture);
            }
        }
        
        public static string SettingRunAsAdmin {
            get {
                return ResourceManager.GetString("SettingRunAsAdmin", resourceCulture);
            }
        }
        
        public static string SettingStartAtBoot {
            get {
                return ResourceManager.GetString("SettingStartAtBoot", resourceCulture);
            }
        }
        
        public static string TitleAdmin {
            get {
                return ResourceManager.GetString("TitleAdmin", resourceCulture);
            }
        }
        
        public static string TitleExpiredMessage {
            get {
                return ResourceManager.GetString("TitleExpiredMessage", resourceCulture);
            }
        }
        
        public static string TitleServiceName {
            get {
                return ResourceManager.GetString("TitleServiceName", resourceCulture);
            }
        }
        
        public static string TitleSetting {
            get {
                return ResourceManager.GetString("TitleSetting", resourceCulture);
            }
        }
    }
}
