/*
 * Texts of the auto-join window. The *Format members keep the placeholders the window fills
 * through string.Format.
 */
namespace Resources
{
    public static class ModelUpKeepText
    {
        public static string FontFamily => "Segoe UI";
        public static string CommonReady => "Ready";
        public static string CommonTipTitle => "Information";
        public static string CommonErrorTitle => "Error";
        public static string JoinWindowTitle => "Auto Join Geometry";
        public static string JoinModeSectionTitle => "Mode";
        public static string JoinAutoMode => "Auto join";
        public static string JoinBatchUnjoinMode => "Batch unjoin";
        public static string JoinScopeSectionTitle => "Scope";
        public static string JoinViewScope => "Active view";
        public static string JoinSelectionScope => "Current selection";
        public static string JoinRulesSectionTitle => "Join rules";
        public static string JoinRulesBadgeEmpty => "No rules";
        public static string JoinRulesBadgeFormat => "{0} rules";
        public static string JoinAddRuleButton => "Add rule";
        public static string JoinDeleteRuleButton => "Delete rule";
        public static string JoinClearRulesButton => "Clear rules";
        public static string JoinRestoreRulesButton => "Restore defaults";
        public static string JoinExportRulesButton => "Export rules";
        public static string JoinImportRulesButton => "Import rules";
        public static string JoinPrimaryColumn => "Primary category (cuts)";
        public static string JoinSecondaryColumn => "Secondary category (is cut)";
        public static string JoinRunButton => "Run";
        public static string JoinRunAutoButton => "Run auto join";
        public static string JoinRunUnjoinButton => "Run unjoin";
        public static string JoinRuleAdded => "Rule added.";
        public static string JoinSelectRuleFirst => "Select a rule first.";
        public static string JoinDeletedRulesFormat => "Deleted {0} rule(s).";
        public static string JoinConfirmClearRules => "Delete all join rules?";
        public static string JoinConfirmClearTitle => "Clear rules";
        public static string JoinClearedRules => "All rules cleared.";
        public static string JoinRestoredDefaultRules => "Default rules restored.";
        public static string JoinNoRulesExport => "There are no rules.";
        public static string JoinExportDialogTitle => "Export join rules";
        public static string JoinImportDialogTitle => "Import join rules";
        public static string JoinRuleFileFilter => "Join rule files (*.json)|*.json|All files (*.*)|*.*";
        public static string JoinExportDefaultFileName => "AutoJoinRules.json";
        public static string JoinExportSuccessPrefix => "Rules exported to: ";
        public static string JoinExportedRules => "Rules exported.";
        public static string JoinExportFailPrefix => "Export failed: ";
        public static string JoinExportErrorTitle => "Export error";
        public static string JoinImportLoadedFormat => "Loaded {0} rule(s).";
        public static string JoinImportSuccessTitle => "Import rules";
        public static string JoinImportedRuleCountFormat => "Imported {0} rule(s).";
        public static string JoinImportEmpty => "The file contains no rules.";
        public static string JoinImportFailPrefix => "Import failed: ";
        public static string JoinImportFailTitle => "Import error";
        public static string JoinScanReadyFormat => "Ready: {0} elements in scope.";
        public static string JoinStatusRunning => "Joining elements...";
        public static string JoinStatusCompleteFormat => "Done in {0:0.##} s: {1} joins.";
        public static string JoinCompletionSummaryFormat => "Scope: {0}\nElements scanned: {1}\nJoined: {2}\nOrder switched: {3}\nFailed: {4}\nTime: {5:0.##} s";
        public static string JoinCompleteTitle => "Auto join complete";
        public static string JoinExecutionFailPrefix => "Run failed: ";
        public static string JoinStatusUnjoinRunning => "Unjoining elements...";
        public static string JoinStatusUnjoinCompleteFormat => "Done in {0:0.##} s: {1} unjoined.";
        public static string JoinUnjoinSummaryFormat => "Scope: {0}\nElements scanned: {1}\nUnjoined: {2}\nTime: {3:0.##} s";
        public static string JoinUnjoinCompleteTitle => "Unjoin complete";
    }
}
