/*
 * Holds the state of one report: four flags, a timestamp and a duration as long values, priority,
 * rank and level as ints, and seventeen text values such as title, owner, path and comment, each
 * kept in its own TextBuffer. Every value has a plain getter and setter with no checks. Reset puts
 * everything back to its start values, and Copy returns a shallow clone.
 */
#region


#endregion

namespace CloudStorage
{
    internal sealed class ReportState
    {
        /// <summary>
        /// The four flags (active, deleted, hidden and locked) start false and change only through
        /// their own setters or Reset.
        /// </summary>
        private bool active;

        /// <summary>
        /// Timestamp and duration are both 64-bit, but their start values differ: timestamp starts
        /// at 0 and duration at -1.
        /// </summary>
        private long timestamp;

        private bool deleted;

        private bool hidden;

        private int priority;

        /// <summary>
        /// Rank is the only int whose start value is -1; priority and level start at 0.
        /// </summary>
        private int rank;

        private long duration;

        private bool locked;

        private int level;

        /// <summary>
        /// Each of the seventeen text fields is a TextBuffer created once with the instance and not
        /// reassigned in this class. Getters and setters go through these buffers rather than
        /// through string fields.
        /// </summary>
        private TextBuffer title = new TextBuffer();

        private TextBuffer description = new TextBuffer();

        private TextBuffer category = new TextBuffer();

        private TextBuffer label = new TextBuffer();

        private TextBuffer notes = new TextBuffer();

        private TextBuffer source = new TextBuffer();

        private TextBuffer target = new TextBuffer();

        private TextBuffer owner = new TextBuffer();

        private TextBuffer location = new TextBuffer();

        private TextBuffer reference = new TextBuffer();

        private TextBuffer summary = new TextBuffer();

        private TextBuffer tag = new TextBuffer();

        private TextBuffer path = new TextBuffer();

        private TextBuffer code = new TextBuffer();

        private TextBuffer uri = new TextBuffer();

        private TextBuffer version = new TextBuffer();

        private TextBuffer comment = new TextBuffer();

        public ReportState()
        {
            // Running Reset from the constructor keeps the start values in one place, so a new
            // instance matches one that has just been reset.
            Reset();
        }

        public void Reset()
        {
            // Every field is set here: numbers and flags by assignment, and each text buffer by a
            // call to T. A field added to the class needs its own line here, or it keeps its old
            // value across a Reset.
            active = false;
            timestamp = 0L;
            deleted = false;
            hidden = false;
            priority = 0;
            rank = -1;
            duration = -1L;
            locked = false;
            level = 0;
            title.T();
            description.T();
            category.T();
            label.T();
            notes.T();
            source.T();
            target.T();
            owner.T();
            location.T();
            reference.T();
            summary.T();
            tag.T();
            path.T();
            code.T();
            uri.T();
            // Comment is cleared here too, so its text is emptied on a Reset like every other text
            // field.
            version.T();
            comment.T();
        }

        public string GetTitle()
        {
            return title.x();
        }

        public void SetTitle(string value)
        {
            title.E(value);
        }

        public string GetDescription()
        {
            return description.x();
        }

        public void SetDescription(string value)
        {
            description.E(value);
        }

        public bool IsActive()
        {
            return active;
        }

        public void SetActive(bool value)
        {
            active = value;
        }

        public string GetCategory()
        {
            return category.x();
        }

        public void SetCategory(string value)
        {
            category.E(value);
        }

        public string GetLabel()
        {
            return label.x();
        }

        public void SetLabel(string value)
        {
            label.E(value);
        }

        public string GetNotes()
        {
            return notes.x();
        }

        public void SetNotes(string value)
        {
            notes.E(value);
        }

        public string GetSource()
        {
            return source.x();
        }

        public void SetSource(string value)
        {
            source.E(value);
        }

        public string GetTarget()
        {
            return target.x();
        }

        public void SetTarget(string value)
        {
            target.E(value);
        }

        public string GetOwner()
        {
            return owner.x();
        }

        public void SetOwner(string value)
        {
            owner.E(value);
        }

        public long GetTimestamp()
        {
            return timestamp;
        }

        public void SetTimestamp(long value)
        {
            timestamp = value;
        }

        public string GetLocation()
        {
            return location.x();
        }

        public void SetLocation(string value)
        {
            location.E(value);
        }

        public string GetReference()
        {
            return reference.x();
        }

        public void SetReference(string value)
        {
            reference.E(value);
        }

        public string GetSummary()
        {
            return summary.x();
        }

        public void SetSummary(string value)
        {
            summary.E(value);
        }

        public string GetTag()
        {
            return tag.x();
        }

        public void SetTag(string value)
        {
            tag.E(value);
        }

        public bool IsDeleted()
        {
            return deleted;
        }

        /// <summary>
        /// The flags are independent of each other. Setting deleted leaves active, hidden and
        /// locked as they were, and no setter checks one field against another.
        /// </summary>
        public void SetDeleted(bool value)
        {
            deleted = value;
        }

        public bool IsHidden()
        {
            return hidden;
        }

        public void SetHidden(bool value)
        {
            hidden = value;
        }

        public int GetPriority()
        {
            return priority;
        }

        public void SetPriority(int value)
        {
            priority = value;
        }

        public int GetRank()
        {
            return rank;
        }

        /// <summary>
        /// No range check is made, so any int is stored. Passing -1 puts rank back to the value
        /// Reset gives it.
        /// </summary>
        public void SetRank(int value)
        {
            rank = value;
        }

        public string GetPath()
        {
            return path.x();
        }

        public void SetPath(string value)
        {
            path.E(value);
        }

        public string GetCode()
        {
            return code.x();
        }

        public void SetCode(string value)
        {
            code.E(value);
        }

        public long GetDuration()
        {
            return duration;
        }

        /// <summary>
        /// Like SetRank, any long is accepted, and -1 matches the value Reset gives.
        /// </summary>
        public void SetDuration(long value)
        {
            duration = value;
        }

        public string GetUri()
        {
            return uri.x();
        }

        public void SetUri(string value)
        {
            uri.E(value);
        }

        public bool IsLocked()
        {
            return locked;
        }

        public void SetLocked(bool value)
        {
            locked = value;
        }

        public string GetVersion()
        {
            return version.x();
        }

        public void SetVersion(string value)
        {
            version.E(value);
        }

        public int GetLevel()
        {
            return level;
        }

        public void SetLevel(int value)
        {
            level = value;
        }

        public string GetComment()
        {
            return comment.x();
        }

        public void SetComment(string value)
        {
            comment.E(value);
        }

        public object Copy()
        {
            // MemberwiseClone copies the flags and numbers but shares all seventeen TextBuffer
            // objects with the original. Setting text on the copy, or resetting it, therefore acts
            // on buffers the original also uses.
            return MemberwiseClone();
        }
    }
}
