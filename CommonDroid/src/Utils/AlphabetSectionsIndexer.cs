using System;
using System.Collections.Generic;

namespace CommonDroid.Utils
{
    /// <summary>
    /// Fast-scroll sections for a sorted list: one section per distinct upper-case first letter,
    /// in list order; keys that are empty or start with no letter fall under "#". The sections
    /// are taken from the list as it is when the indexer is built.
    /// </summary>
    public sealed class AlphabetSectionsIndexer<T>
    {
        private readonly List<string> _sections = new List<string>();
        private readonly List<int> _sectionPositions = new List<int>();
        private readonly List<int> _positionSections = new List<int>();

        public AlphabetSectionsIndexer(IList<T> items, Func<T, string> keySelector)
        {
            if (items == null) return;

            for (var position = 0; position < items.Count; position++)
            {
                var key = keySelector(items[position]);
                var section = !string.IsNullOrEmpty(key) && char.IsLetter(key[0]) ? char.ToUpper(key[0]).ToString() : "#";
                if (_sections.Count == 0 || _sections[_sections.Count - 1] != section)
                {
                    _sections.Add(section);
                    _sectionPositions.Add(position);
                }
                _positionSections.Add(_sections.Count - 1);
            }
        }

        public Java.Lang.Object[] GetSections()
        {
            return _sections.ConvertAll(s => (Java.Lang.Object)new Section(s)).ToArray();
        }

        public int GetPositionForSection(int section)
        {
            if (_sectionPositions.Count == 0) return 0;
            return _sectionPositions[Math.Max(0, Math.Min(section, _sectionPositions.Count - 1))];
        }

        public int GetSectionForPosition(int position)
        {
            if (_positionSections.Count == 0) return 0;
            return _positionSections[Math.Max(0, Math.Min(position, _positionSections.Count - 1))];
        }

        /// <summary>
        /// A section label as the fast-scroll overlay shows it, through ToString.
        /// </summary>
        private sealed class Section : Java.Lang.Object
        {
            private readonly string _label;

            public Section(string label)
            {
                _label = label;
            }

            public override string ToString() => _label;
        }
    }
}
