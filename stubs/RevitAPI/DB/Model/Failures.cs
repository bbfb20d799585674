// Stand-in for Revit's API (failure definitions, messages and their processing): definitions live in
// a session-wide registry; a document keeps the messages posted during a transaction until it ends.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }
    public enum FailureResolutionType { Invalid, Default, CreateElements, DeleteElements, SkipElements, MoveElements, FixElements, DetachElements, QuitEditMode, UnlockConstraints, SetValue, SaveDocument, ShowElements, Others }
    public enum FailureProcessingResult { Continue, ProceedWithCommit, WaitForUserInput, ProceedWithRollBack }

    public partial class FailureDefinitionId : IEquatable<FailureDefinitionId>
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public bool IsValidObject => true;
        public bool Equals(FailureDefinitionId other) => other is not null && other.Guid == Guid;
        public override bool Equals(object obj) => Equals(obj as FailureDefinitionId);
        public override int GetHashCode() => Guid.GetHashCode();
        public override string ToString() => Guid.ToString();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public partial class FailureDefinition
    {
        private readonly List<(FailureResolutionType type, string caption, Type resolutionClass)> resolutions = new List<(FailureResolutionType, string, Type)>();
        private FailureResolutionType defaultResolution = FailureResolutionType.Invalid;

        internal FailureDefinition(FailureDefinitionId id, FailureSeverity severity, string text)
        {
            Id = id; Severity = severity; Text = text ?? "";
        }

        internal FailureDefinitionId Id { get; }
        internal FailureSeverity Severity { get; }
        internal string Text { get; }

        /// <summary>
        /// Registers the definition in the session. Revit rejects an id registered before; the stand-in
        /// lets the same id be registered again with the same severity and text (an add-in started in
        /// another test) and throws when they differ.
        /// </summary>
        public static FailureDefinition CreateFailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            if (messageString == null) throw new ArgumentNullException(nameof(messageString));
            var old = FailureDefinitionRegistry.Lookup(id);
            if (old != null && (old.Severity != severity || old.Text != messageString))
                throw new ArgumentException("The FailureDefinitionId is already used to register another FailureDefinition.");
            var definition = new FailureDefinition(id, severity, messageString);
            FailureDefinitionRegistry.Register(definition);
            return definition;
        }

        public FailureDefinitionId GetFailureDefinitionId() => Id;
        public FailureSeverity GetSeverity() => Severity;
        public string GetDescriptionText() => Text;

        public void AddResolutionType(FailureResolutionType type, string caption, Type classOfResolution)
        {
            if (resolutions.Any(r => r.type == type))
                throw new ArgumentException("The resolution type is already added to this failure definition.");
            resolutions.Add((type, caption, classOfResolution));
        }

        public void SetDefaultResolutionType(FailureResolutionType type)
        {
            if (!IsResolutionApplicable(type))
                throw new ArgumentException("The resolution type is not applicable to this failure definition.");
            defaultResolution = type;
        }

        public FailureResolutionType GetDefaultResolutionType() => defaultResolution;
        public bool HasResolutions() => resolutions.Count > 0;
        public bool IsResolutionApplicable(FailureResolutionType type) => resolutions.Any(r => r.type == type);
        public IList<FailureResolutionType> GetApplicableResolutionTypes() => resolutions.Select(r => r.type).ToList();
        public string GetResolutionCaption(FailureResolutionType type) => resolutions.FirstOrDefault(r => r.type == type).caption;
        /// <summary>The class given with a resolution type (a stand-in member).</summary>
        public Type GetResolutionClass(FailureResolutionType type) => resolutions.FirstOrDefault(r => r.type == type).resolutionClass;
    }

    /// <summary>The session's failure definitions (Application.GetFailureDefinitionRegistry()).</summary>
    public partial class FailureDefinitionRegistry
    {
        private static readonly Dictionary<FailureDefinitionId, FailureDefinition> definitions = new Dictionary<FailureDefinitionId, FailureDefinition>();
        private static readonly object gate = new object();

        static FailureDefinitionRegistry() { Reset(); }
        internal FailureDefinitionRegistry() { }

        /// <summary>The registry of the session (a stand-in member).</summary>
        public static FailureDefinitionRegistry Current { get; } = new FailureDefinitionRegistry();

        public FailureDefinition FindFailureDefinition(FailureDefinitionId id) => Lookup(id);
        public IList<FailureDefinition> ListAllFailureDefinitions() { lock (gate) return definitions.Values.ToList(); }

        /// <summary>The definition registered under the id, or null (a stand-in member).</summary>
        public static FailureDefinition Lookup(FailureDefinitionId id)
        {
            if (id == null) return null;
            lock (gate) return definitions.TryGetValue(id, out var d) ? d : null;
        }

        /// <summary>Forgets the add-ins' definitions, as a new Revit session would (a stand-in member).</summary>
        public static void Reset()
        {
            // After a reset the registry holds only the DuplicateValue definition, whereas Revit's
            // registry holds all of its built-in failures, so other built-in ids look up to null
            // here.
            lock (gate) definitions.Clear();
            Register(BuiltInFailures.GeneralFailures.DuplicateValueDefinition());
        }

        internal static void Register(FailureDefinition definition) { lock (gate) definitions[definition.Id] = definition; }
    }

    public static partial class BuiltInFailures
    {
        public static partial class GeneralFailures
        {
            public static FailureDefinitionId DuplicateValue { get; } = new FailureDefinitionId(new Guid("b4176cef-6086-45a8-a066-c3fd424c9412"));

            internal static FailureDefinition DuplicateValueDefinition() =>
                new FailureDefinition(DuplicateValue, FailureSeverity.Warning, "Elements have duplicate \"Mark\" values.");
        }
    }

    public abstract partial class FailureResolution
    {
        public bool IsValidObject => true;
    }

    /// <summary>The resolution that deletes the failing elements.</summary>
    public partial class DeleteElements : FailureResolution
    {
        private DeleteElements(Document document, ICollection<ElementId> ids) { Document = document; ElementIds = ids.ToList(); }
        internal Document Document { get; }
        internal IList<ElementId> ElementIds { get; }
        public static DeleteElements Create(Document document, ElementId elementId) => new DeleteElements(document, new[] { elementId });
        public static DeleteElements Create(Document document, ICollection<ElementId> elementIds) => new DeleteElements(document, elementIds);
    }

    public partial class FailureMessage
    {
        private readonly List<ElementId> failing = new List<ElementId>();
        private readonly List<ElementId> additional = new List<ElementId>();

        public FailureMessage(FailureDefinitionId id)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
        }

        internal FailureDefinitionId Id { get; }
        internal FailureDefinition Definition => FailureDefinitionRegistry.Lookup(Id);

        public FailureDefinitionId GetFailureDefinitionId() => Id;
        public string GetDescriptionText() => Definition?.GetDescriptionText() ?? "";
        public FailureSeverity GetSeverity() => Definition?.GetSeverity() ?? FailureSeverity.None;
        public bool HasResolutions() => Definition?.HasResolutions() ?? false;

        public FailureMessage SetFailingElement(ElementId id) { failing.Clear(); if (id != null) failing.Add(id); return this; }
        public FailureMessage SetFailingElements(ICollection<ElementId> ids) { failing.Clear(); failing.AddRange(ids ?? new ElementId[0]); return this; }
        public ICollection<ElementId> GetFailingElements() => failing.ToList();
        public FailureMessage SetAdditionalElement(ElementId id) { additional.Clear(); if (id != null) additional.Add(id); return this; }
        public FailureMessage SetAdditionalElements(ICollection<ElementId> ids) { additional.Clear(); additional.AddRange(ids ?? new ElementId[0]); return this; }
        public ICollection<ElementId> GetAdditionalElements() => additional.ToList();

        public override string ToString() => GetDescriptionText();
    }

    public partial class FailureMessageKey
    {
        internal FailureMessageKey(int value) { Value = value; }
        internal int Value { get; }
        public bool IsValidObject => true;
    }

    /// <summary>A posted failure as a failures preprocessor sees it.</summary>
    public partial class FailureMessageAccessor
    {
        internal FailureMessageAccessor(FailureMessage message) { Message = message; }
        internal FailureMessage Message { get; }
        public FailureDefinitionId GetFailureDefinitionId() => Message.GetFailureDefinitionId();
        public string GetDescriptionText() => Message.GetDescriptionText();
        public FailureSeverity GetSeverity() => Message.GetSeverity();
        public ICollection<ElementId> GetFailingElementIds() => Message.GetFailingElements();
        public ICollection<ElementId> GetAdditionalElementIds() => Message.GetAdditionalElements();
        public bool HasResolutions() => Message.HasResolutions();
        public FailureResolutionType GetDefaultResolutionType() => Message.Definition?.GetDefaultResolutionType() ?? FailureResolutionType.Invalid;
        public string GetDefaultResolutionCaption() => Message.Definition?.GetResolutionCaption(GetDefaultResolutionType()) ?? "";
    }

    /// <summary>The failures posted in the transaction being committed.</summary>
    public partial class FailuresAccessor
    {
        private readonly Document document;
        private readonly List<FailureMessage> messages;
        private readonly string transactionName;

        internal FailuresAccessor(Document document, List<FailureMessage> messages, string transactionName)
        {
            this.document = document; this.messages = messages; this.transactionName = transactionName;
        }

        public Document GetDocument() => document;
        public string GetTransactionName() => transactionName;
        public IList<FailureMessageAccessor> GetFailureMessages() => messages.Select(m => new FailureMessageAccessor(m)).ToList();
        public IList<FailureMessageAccessor> GetFailureMessages(FailureSeverity severity) =>
            messages.Where(m => m.GetSeverity() == severity).Select(m => new FailureMessageAccessor(m)).ToList();
        public FailureSeverity GetSeverity() => messages.Count == 0 ? FailureSeverity.None : messages.Max(m => m.GetSeverity());

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure == null) throw new ArgumentNullException(nameof(failure));
            if (failure.GetSeverity() != FailureSeverity.Warning)
                throw new ArgumentException("The failure is not a warning and cannot be deleted.");
            messages.Remove(failure.Message);
        }

        public void DeleteAllWarnings() => messages.RemoveAll(m => m.GetSeverity() == FailureSeverity.Warning);
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public partial class Document
    {
        private readonly List<FailureMessage> modelPostedFailures = new List<FailureMessage>();
        private readonly List<FailureMessage> modelWarnings = new List<FailureMessage>();
        private int modelNextFailureKey = 1;

        /// <summary>Records the message; it is processed when the transaction commits (Revit needs an open transaction).</summary>
        public FailureMessageKey PostFailure(FailureMessage failure)
        {
            if (failure == null) throw new ArgumentNullException(nameof(failure));
            CheckModifiable();
            modelPostedFailures.Add(failure);
            return new FailureMessageKey(modelNextFailureKey++);
        }

        /// <summary>The failures that stayed after their transactions committed, oldest first.</summary>
        public IList<FailureMessage> GetWarnings() => modelWarnings.ToList();

        /// <summary>Runs the preprocessor over the posted failures; false means roll back.</summary>
        internal bool ProcessPostedFailures(IFailuresPreprocessor preprocessor, string transactionName)
        {
            var result = FailureProcessingResult.Continue;
            // Only ProceedWithRollBack rolls back. Every other result commits, and any error
            // messages that remain are kept with the warnings that GetWarnings returns, a list
            // that only grows. Revit does not commit a transaction while unresolved errors remain,
            // and its GetWarnings gives only the warnings currently in the document.
            if (preprocessor != null && modelPostedFailures.Count > 0)
                result = preprocessor.PreprocessFailures(new FailuresAccessor(this, modelPostedFailures, transactionName));
            if (result == FailureProcessingResult.ProceedWithRollBack)
            {
                modelPostedFailures.Clear();
                return false;
            }
            modelWarnings.AddRange(modelPostedFailures);
            modelPostedFailures.Clear();
            return true;
        }

        internal void DiscardPostedFailures() => modelPostedFailures.Clear();
    }
}
