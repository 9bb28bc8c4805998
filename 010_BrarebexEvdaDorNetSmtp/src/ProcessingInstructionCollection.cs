using System.Collections;
using System.Collections.Generic;
using InfiniTec.Collection.Generic;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// A collection of processing instructions found in a mail.
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    public sealed class ProcessingInstructionCollection : IEnumerable<ProcessingInstruction>
    {
        /// <summary>
        /// Instructions are keyed by Name, so two instructions with the same name cannot both be
        /// stored.
        /// </summary>
        private readonly KeyedCollection<string, ProcessingInstruction> _Items = new KeyedCollection<string, ProcessingInstruction>(instruction => instruction.Name);

        internal void Add(ProcessingInstruction instruction)
        {
            _Items.Add(instruction);
        }

        internal void AddRange(IEnumerable<ProcessingInstruction> instructions)
        {
            _Items.AddRange(instructions);
        }

        /// <summary>
        /// Tries to retrieve all processing instructions with a given name and casts them to <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">A type of <see cref="ProcessingInstruction"/>.</typeparam>
        /// <param name="name">Name of the processing instruction to find.</param>
        /// <param name="result"><see cref="ProcessingInstruction"/> with the given name casted to <typeparamref name="T"/>.</param>
        /// <returns><c>true</c>, if <paramref name="result"/> is set; otherwise <c>false</c>.</returns>
        public bool TryGet<T>(string name, out T result) where T : ProcessingInstruction
        {
            ProcessingInstruction value;
            bool found = _Items.TryGetItem(name, out value);
            // If the stored instruction is not a T, the cast throws instead of returning false.
            result = (T)value;
            return found;
        }

        /// <summary>
        /// Gets <see cref="ProcessingInstruction"/> by <paramref name="name"/> cast to given <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">A type of <see cref="ProcessingInstruction"/>.</typeparam>
        /// <param name="name">Name of the processing instructions to get.</param>
        /// <returns><see cref="ProcessingInstruction"/> by its <paramref name="name"/>,. Otherwise null.</returns>
        public T Get<T>(string name) where T : ProcessingInstruction
        {
            // The indexer decides what happens for an unknown name; a wrong type makes the cast
            // throw.
            return (T)_Items[name];
        }

        /// <inheritdoc />
        public IEnumerator<ProcessingInstruction> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Import(IEnumerable<ProcessingInstruction> processingInstructions)
        {
            // Import replaces everything; the collection is cleared first, so only the imported
            // instructions remain.
            this._Items.Clear();
            this._Items.AddRange(processingInstructions);
        }
    }
}
