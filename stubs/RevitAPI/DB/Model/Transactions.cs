// Stand-in for Revit's API (Transaction, FailureHandlingOptions): a transaction opens the document
// for changes (Document.OpenTransactions) and, on commit, hands the failures posted meanwhile to its
// failures preprocessor. There is no undo: a rollback only closes the transaction and drops them.
using System;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public partial class FailureHandlingOptions
    {
        private IFailuresPreprocessor preprocessor;
        private bool clearAfterRollback, forcedModalHandling = true, delayedMiniWarnings;
        internal FailureHandlingOptions() { }
        internal FailureHandlingOptions Copy() => (FailureHandlingOptions)MemberwiseClone();

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor failuresPreprocessor) { preprocessor = failuresPreprocessor; return this; }
        public IFailuresPreprocessor GetFailuresPreprocessor() => preprocessor;
        public FailureHandlingOptions SetClearAfterRollback(bool value) { clearAfterRollback = value; return this; }
        public bool GetClearAfterRollback() => clearAfterRollback;
        public FailureHandlingOptions SetForcedModalHandling(bool value) { forcedModalHandling = value; return this; }
        public bool GetForcedModalHandling() => forcedModalHandling;
        public FailureHandlingOptions SetDelayedMiniWarnings(bool value) { delayedMiniWarnings = value; return this; }
        public bool GetDelayedMiniWarnings() => delayedMiniWarnings;
    }

    public partial class Transaction : IDisposable
    {
        private readonly Document document;
        private string name;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions failureOptions = new FailureHandlingOptions();
        private bool disposed;

        public Transaction(Document document) : this(document, null) { }

        public Transaction(Document document, string name)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.name = name;
        }

        public bool IsValidObject => !disposed;
        public string GetName() => name ?? "";
        public void SetName(string name) { this.name = name; }
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status != TransactionStatus.Uninitialized;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;
        public FailureHandlingOptions GetFailureHandlingOptions() => failureOptions.Copy();
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { failureOptions = (options ?? throw new ArgumentNullException(nameof(options))).Copy(); }

        public TransactionStatus Start(string transactionName)
        {
            name = transactionName;
            return Start();
        }

        public TransactionStatus Start()
        {
            if (disposed) throw new InvalidOperationException("The transaction has been disposed.");
            if (status != TransactionStatus.Uninitialized) throw new InvalidOperationException("The transaction has already been started.");
            if (string.IsNullOrEmpty(name)) throw new InvalidOperationException("The transaction's name is not set; a transaction needs a name to start.");
            if (!document.IsValidObject) throw new InvalidOperationException("The document is closed.");
            if (document.IsReadOnly) throw new InvalidOperationException("The document is read-only: a transaction cannot be started.");
            // Revit refuses to start a transaction while another one is open in the same document.
            // This stub only counts open transactions, so they may overlap.
            document.OpenTransactions++;
            status = TransactionStatus.Started;
            return status;
        }

        public TransactionStatus Commit() => Commit(failureOptions);

        public TransactionStatus Commit(FailureHandlingOptions options)
        {
            CheckStarted();
            // Only the preprocessor is read from the options. The clear-after-rollback,
            // forced-modal and delayed-warning settings, which Revit acts on, change nothing in
            // this stub.
            bool keep = document.ProcessPostedFailures(options?.GetFailuresPreprocessor(), GetName());
            document.OpenTransactions--;
            status = keep ? TransactionStatus.Committed : TransactionStatus.RolledBack;
            return status;
        }

        public TransactionStatus RollBack() => RollBack(failureOptions);

        public TransactionStatus RollBack(FailureHandlingOptions options)
        {
            CheckStarted();
            // The options are ignored here, and the posted failures are dropped whatever they say.
            // Revit applies them to a rollback.
            document.DiscardPostedFailures();
            document.OpenTransactions--;
            status = TransactionStatus.RolledBack;
            return status;
        }

        private void CheckStarted()
        {
            if (status != TransactionStatus.Started)
                throw new InvalidOperationException("The transaction has not been started or has already ended.");
        }

        /// <summary>A transaction still open when disposed is rolled back, as in Revit.</summary>
        public void Dispose()
        {
            if (disposed) return;
            if (status == TransactionStatus.Started) RollBack();
            disposed = true;
        }
    }

    public partial class Document
    {
        /// <summary>Runs a change the stand-in makes on its own (loading a family, reading a file) as if a transaction were open.</summary>
        internal void ModelModify(Action change)
        {
            OpenTransactions++;
            try { change(); }
            finally { OpenTransactions--; }
        }
    }
}
