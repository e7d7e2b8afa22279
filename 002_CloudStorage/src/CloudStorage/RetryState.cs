/*
 * Holds a retry's attempt number, its limit and a text value. Attempt starts at -1 and limit at 0,
 * and the two-argument constructor resets first and then sets the text and the limit, which leaves
 * attempt at -1.
 */
namespace CloudStorage
{
    internal sealed class RetryState
    {
        private int attempt;

        private int limit;

        private TextBuffer value = new TextBuffer();

        public RetryState()
        {
            Reset();
        }

        public RetryState(string d, int e)
        {
            Reset();
            SetValue(d);
            SetLimit(e);
        }

        public void Reset()
        {
            attempt = -1;
            limit = 0;
            value.T();
        }

        public void CopyTo(TextBuffer d)
        {
            // The target gets T before GT, so the step on the target runs first and the value
            // buffer's data is passed in after it.
            d.T();
            d.GT(value.x(), value.F());
        }

        public string GetValue()
        {
            return value.x();
        }

        public void SetValue(string d)
        {
            value.E(d);
        }

        public int GetAttempt()
        {
            return attempt;
        }

        public void SetAttempt(int d)
        {
            attempt = d;
        }

        public int GetLimit()
        {
            return limit;
        }

        public void SetLimit(int d)
        {
            limit = d;
        }

        public object Copy()
        {
            // The clone is shallow and shares the value buffer with the original.
            return MemberwiseClone();
        }
    }
}
