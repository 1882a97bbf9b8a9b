// Stand-in for the Revit API (not Revit itself): transactions. Each Start takes a snapshot of the whole model
// (element table and every element's state); RollBack, or Dispose without Commit, puts the snapshot back.
// Only an open Transaction makes the document modifiable; one Transaction at a time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Transaction : IDisposable
    {
        private readonly Document _doc;
        private object _snapshot;
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions _options = new FailureHandlingOptions();

        public Transaction(Document document, string name = "") { _doc = document; Name = name; }
        public string Name { get; set; }
        public bool HasStarted() => _status == TransactionStatus.Started;
        public TransactionStatus GetStatus() => _status;
        public FailureHandlingOptions GetFailureHandlingOptions() => _options;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => _options = options;

        public TransactionStatus Start()
        {
            if (HasStarted()) throw new Exceptions.InvalidOperationException("The transaction has already been started.");
            if (_doc.OpenTransactions > 0) throw new Exceptions.InvalidOperationException("Another transaction is already open in the document.");
            _snapshot = _doc.Snapshot();
            _doc.OpenTransactions++;
            _doc.Failures.Clear();
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string name) { Name = name; return Start(); }

        // Failures posted while it was open (and an error for each wall whose top constraint lies below its base) go to
        // the preprocessor; errors it leaves roll the transaction back.
        public TransactionStatus Commit()
        {
            if (!HasStarted()) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            foreach (var wall in _doc.Elements.Values.OfType<Wall>().Where(w => w.TopIsBelowBase()).ToList())
                _doc.PostFailure(new FailureMessage(FailureSeverity.Error));
            // The preprocessor's FailureProcessingResult is ignored in this stub, and only the
            // failures still in the list decide the outcome. In Revit, returning
            // ProceedWithRollBack rolls the transaction back.
            if (_doc.Failures.Count > 0 && _options.Preprocessor != null)
                _options.Preprocessor.PreprocessFailures(new FailuresAccessor(_doc));
            bool errors = _doc.Failures.Any(f => f.GetSeverity() != FailureSeverity.Warning);
            _doc.Failures.Clear();
            if (errors) return RollBack();
            _doc.OpenTransactions--;
            return _status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (!HasStarted()) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            _doc.Restore(_snapshot);
            _doc.OpenTransactions--;
            _doc.Failures.Clear();
            return _status = TransactionStatus.RolledBack;
        }

        public void Dispose() { if (HasStarted()) RollBack(); }
    }

    public partial class TransactionGroup : IDisposable
    {
        private readonly Document _doc;
        private object _snapshot;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        public TransactionGroup(Document document, string name = "") { _doc = document; Name = name; }
        public string Name { get; set; }
        public bool HasStarted() => _status == TransactionStatus.Started;
        public TransactionStatus GetStatus() => _status;

        public TransactionStatus Start()
        {
            if (HasStarted()) throw new Exceptions.InvalidOperationException("The group has already been started.");
            if (_doc.OpenTransactions > 0) throw new Exceptions.InvalidOperationException("A transaction is open in the document.");
            _snapshot = _doc.Snapshot();
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Commit() => End(TransactionStatus.Committed);
        /// <summary>
        /// This stub keeps no undo history, so Assimilate does exactly what Commit does. In Revit,
        /// Assimilate merges the group's transactions into one undo record.
        /// </summary>
        public TransactionStatus Assimilate() => End(TransactionStatus.Committed);

        public TransactionStatus RollBack()
        {
            End(TransactionStatus.RolledBack);
            _doc.Restore(_snapshot);
            return _status;
        }

        public void Dispose() { if (HasStarted()) RollBack(); }

        private TransactionStatus End(TransactionStatus status)
        {
            if (!HasStarted()) throw new Exceptions.InvalidOperationException("The group has not been started.");
            if (_doc.OpenTransactions > 0) throw new Exceptions.InvalidOperationException("A transaction in the group is still open.");
            return _status = status;
        }
    }

    public partial class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
    }

    public partial interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    // A warning or error raised in a transaction; Document.PostFailure adds one (the stand-in raises only the wall-top error at commit).
    public partial class FailureMessage
    {
        public FailureMessage(FailureSeverity severity) { Severity = severity; }
        internal FailureSeverity Severity;
    }

    public partial class FailureMessageAccessor
    {
        internal readonly FailureMessage Message;
        internal FailureMessageAccessor(FailureMessage message) { Message = message; }
        public FailureSeverity GetSeverity() => Message.Severity;
    }

    public partial class FailuresAccessor
    {
        private readonly Document _doc;
        internal FailuresAccessor(Document doc) { _doc = doc; }
        public IList<FailureMessageAccessor> GetFailureMessages() => _doc.Failures.ToList();
        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.GetSeverity() != FailureSeverity.Warning) throw new Exceptions.ArgumentException("The failure is not a warning.");
            _doc.Failures.Remove(failure);
        }
    }

    public partial class Document
    {
        internal readonly List<FailureMessageAccessor> Failures = new List<FailureMessageAccessor>();
        public void PostFailure(FailureMessage failure)
        {
            CheckModifiable();
            Failures.Add(new FailureMessageAccessor(failure));
        }
    }
}
