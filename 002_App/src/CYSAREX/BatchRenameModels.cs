/*
 * Holds the data passed between a batch-rename screen and the code that applies it. The two item
 * classes are rows: one for any element and one for sheets. Each raises PropertyChanged when its
 * checkbox, proposed new value, status or conflict flag is set, so a bound view refreshes as
 * previews are recomputed. The two option classes carry the rename or renumber settings as plain
 * values. BatchRenameExecutionResult returns the counts from a run.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;

namespace CYSAREX
{
    // ---------- 模型类 (分离 UI Item 和 参数 Options) ----------
    
    public class GeneralRenameItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Rows start checked. The setter raises PropertyChanged on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        private bool _isSelected = true;
        public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged("IsSelected"); } }
        public int DisplayIndex { get; set; }
        public Element? Element { get; set; }
        public ElementId? ElementId { get; set; }
        public string CategoryOrType { get; set; }
        public string OriginalName { get; set; }
        
        private string _newName = string.Empty;
        public string NewName { get => _newName; set { _newName = value; OnPropertyChanged("NewName"); } }
        
        /// <summary>
        /// Status starts as the text "正常" (normal) and notifies on each set. DisplayIndex,
        /// CategoryOrType and OriginalName are plain auto-properties, so changing them after
        /// binding does not refresh a view.
        /// </summary>
        private string _status = "正常";
        public string Status { get => _status; set { _status = value; OnPropertyChanged("Status"); } }
        
        private bool _hasConflict = false;
        public bool HasConflict { get => _hasConflict; set { _hasConflict = value; OnPropertyChanged("HasConflict"); } }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Nothing is raised when no handler is attached. The names are string literals, so
        /// renaming a property without changing its literal breaks the binding refresh.
        /// </summary>
        protected void OnPropertyChanged(string propName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }

    /// <summary>
    /// Sheet rows keep the original number and name beside separate proposed values, so a sheet
    /// number and a sheet name can be previewed and changed independently.
    /// </summary>
    public class SheetRenameItem : INotifyPropertyChanged
    {
        private bool _isSelected = true;
        public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged("IsSelected"); } }
        public int DisplayIndex { get; set; }
        public ViewSheet? SheetElement { get; set; }
        public ElementId? ElementId { get; set; }
        public string OriginalSheetNumber { get; set; }
        public string OriginalSheetName { get; set; }

        private string _newSheetNumber = string.Empty;
        public string NewSheetNumber { get => _newSheetNumber; set { _newSheetNumber = value; OnPropertyChanged("NewSheetNumber"); } }

        private string _newSheetName = string.Empty;
        public string NewSheetName { get => _newSheetName; set { _newSheetName = value; OnPropertyChanged("NewSheetName"); } }

        private string _status = "正常";
        public string Status { get => _status; set { _status = value; OnPropertyChanged("Status"); } }
        
        private bool _hasConflict = false;
        public bool HasConflict { get => _hasConflict; set { _hasConflict = value; OnPropertyChanged("HasConflict"); } }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }

    // ---------- 配置选项类 (用于传递组合条件到底层服务) ----------

    public class GeneralRenameOptions
    {
        public string FindText { get; set; } = string.Empty;
        public string ReplaceText { get; set; } = string.Empty;
        public bool MatchCase { get; set; } = false;
        public string RemoveText { get; set; } = string.Empty;
        public string Prefix { get; set; } = string.Empty;
        public string Suffix { get; set; } = string.Empty;
        public TextCaseMode CaseMode { get; set; } = TextCaseMode.None;

        /// <summary>起始截取/剔除字符数</summary>
        public int RemoveStartCount { get; set; } = 0;

        /// <summary>末尾截取/剔除字符数</summary>
        public int RemoveEndCount { get; set; } = 0;

        /// <summary>是否清理多余空白</summary>
        public bool TrimExtraWhitespace { get; set; } = true;

        /// <summary>
        /// Assigns the same values as the property initializers. A new instance starts with empty
        /// texts, no case change, zero removal counts and whitespace trimming on.
        /// </summary>
        public GeneralRenameOptions()
        {
            FindText = string.Empty;
            ReplaceText = string.Empty;
            MatchCase = false;
            RemoveText = string.Empty;
            Prefix = string.Empty;
            Suffix = string.Empty;
            CaseMode = TextCaseMode.None;
            RemoveStartCount = 0;
            RemoveEndCount = 0;
            TrimExtraWhitespace = true;
        }
    }

    public class SheetRenumberOptions
    {
        /// <summary>
        /// Numbering is on by default, with prefix "A1-", start 101, step 1 and no suffix. Step is
        /// a plain int, so zero or a negative value is not rejected here.
        /// </summary>
        public bool EnableNumbering { get; set; } = true;
        public string Prefix { get; set; } = "A1-";
        public int StartNumber { get; set; } = 101;
        public int Step { get; set; } = 1;
        /// <summary>
        /// "D3" is a standard .NET integer format that pads to at least three digits. For example,
        /// 7 formats as "007" and 1234 stays "1234".
        /// </summary>
        public string FormatString { get; set; } = "D3";
        public string Suffix { get; set; } = string.Empty;

        /// <summary>
        /// Name transformation is off by default. Its case mode defaults to UpperCase, unlike
        /// GeneralRenameOptions, which defaults to None.
        /// </summary>
        public bool EnableNameTransform { get; set; } = false;
        public string NameFind { get; set; } = string.Empty;
        public string NameReplace { get; set; } = string.Empty;
        public bool NameMatchCase { get; set; } = false;
        public string NameRemoveText { get; set; } = string.Empty;
        public string NamePrefix { get; set; } = string.Empty;
        public string NameSuffix { get; set; } = string.Empty;
        public TextCaseMode NameCase { get; set; } = TextCaseMode.UpperCase;

        public SheetRenumberOptions()
        {
            EnableNumbering = true;
            Prefix = "A1-";
            StartNumber = 101;
            Step = 1;
            FormatString = "D3";
            Suffix = string.Empty;
            EnableNameTransform = false;
            NameFind = string.Empty;
            NameReplace = string.Empty;
            NameMatchCase = false;
            NameRemoveText = string.Empty;
            NamePrefix = string.Empty;
            NameSuffix = string.Empty;
            NameCase = TextCaseMode.UpperCase;
        }
    }

    public class BatchRenameExecutionResult
    {
        public int Total { get; set; }
        public int Updated { get; set; }
        public int Skipped { get; set; }
        public int Failed { get; set; }
        /// <summary>
        /// The failure list starts empty rather than null, so callers can append to it without a
        /// check. Total, Updated, Skipped and Failed are set by whoever runs the batch.
        /// </summary>
        public List<string> FailureDetails { get; set; } = new List<string>();
    }
}
