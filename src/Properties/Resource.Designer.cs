namespace Talnonex.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resource
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal Resource()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Talnonex.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string AllSizes
        {
            get { return ResourceManager.GetString("AllSizes", resourceCulture); }
        }

        internal static string ConversionGrouped
        {
            get { return ResourceManager.GetString("ConversionGrouped", resourceCulture); }
        }

        internal static string Destination
        {
            get { return ResourceManager.GetString("Destination", resourceCulture); }
        }

        internal static string DestStorage
        {
            get { return ResourceManager.GetString("DestStorage", resourceCulture); }
        }

        internal static string ErrorCount
        {
            get { return ResourceManager.GetString("ErrorCount", resourceCulture); }
        }

        internal static string ErrorMessages
        {
            get { return ResourceManager.GetString("ErrorMessages", resourceCulture); }
        }

        internal static string ErrorStatus
        {
            get { return ResourceManager.GetString("ErrorStatus", resourceCulture); }
        }

        internal static string Export
        {
            get { return ResourceManager.GetString("Export", resourceCulture); }
        }

        internal static string ExportAAMA
        {
            get { return ResourceManager.GetString("ExportAAMA", resourceCulture); }
        }

        internal static string ExportASTM
        {
            get { return ResourceManager.GetString("ExportASTM", resourceCulture); }
        }

        internal static string ExportDXFOut
        {
            get { return ResourceManager.GetString("ExportDXFOut", resourceCulture); }
        }

        internal static string ExportIGES
        {
            get { return ResourceManager.GetString("ExportIGES", resourceCulture); }
        }

        internal static string ExportRules
        {
            get { return ResourceManager.GetString("ExportRules", resourceCulture); }
        }

        internal static string ImportMarker
        {
            get { return ResourceManager.GetString("ImportMarker", resourceCulture); }
        }

        internal static string ImportRules
        {
            get { return ResourceManager.GetString("ImportRules", resourceCulture); }
        }

        internal static string ImportRuleTable
        {
            get { return ResourceManager.GetString("ImportRuleTable", resourceCulture); }
        }

        internal static string Marker
        {
            get { return ResourceManager.GetString("Marker", resourceCulture); }
        }

        internal static string Model
        {
            get { return ResourceManager.GetString("Model", resourceCulture); }
        }

        internal static string NotSaved
        {
            get { return ResourceManager.GetString("NotSaved", resourceCulture); }
        }

        internal static string OkSizes
        {
            get { return ResourceManager.GetString("OkSizes", resourceCulture); }
        }

        internal static string Piece
        {
            get { return ResourceManager.GetString("Piece", resourceCulture); }
        }

        internal static string PieceMarker
        {
            get { return ResourceManager.GetString("PieceMarker", resourceCulture); }
        }

        internal static string PiecesCount
        {
            get { return ResourceManager.GetString("PiecesCount", resourceCulture); }
        }

        internal static string RuleTable
        {
            get { return ResourceManager.GetString("RuleTable", resourceCulture); }
        }

        internal static string Saved
        {
            get { return ResourceManager.GetString("Saved", resourceCulture); }
        }

        internal static string SavedOk
        {
            get { return ResourceManager.GetString("SavedOk", resourceCulture); }
        }

        internal static string SavedStatus
        {
            get { return ResourceManager.GetString("SavedStatus", resourceCulture); }
        }

        internal static string SuccessMsg
        {
            get { return ResourceManager.GetString("SuccessMsg", resourceCulture); }
        }

        internal static string SuccessStatus
        {
            get { return ResourceManager.GetString("SuccessStatus", resourceCulture); }
        }

        internal static string Totals
        {
            get { return ResourceManager.GetString("Totals", resourceCulture); }
        }

        internal static string WarningCount
        {
            get { return ResourceManager.GetString("WarningCount", resourceCulture); }
        }

        internal static string WarningMessages
        {
            get { return ResourceManager.GetString("WarningMessages", resourceCulture); }
        }

        internal static string WarningStatus
        {
            get { return ResourceManager.GetString("WarningStatus", resourceCulture); }
        }
    }
}
