/*
 * Holds four strings, each in a separate TextBuffer field, behind paired Get and Set methods that
 * only pass the value on to that field's buffer. Both constructors call Reset first, and the
 * four-argument one then sets the parts from first to fourth. Clone reads the four getters and
 * passes them to that constructor.
 */
namespace CloudStorage
{
    internal sealed class FourPartText
    {
        private TextBuffer fourthPart = new TextBuffer();

        private TextBuffer firstPart = new TextBuffer();

        private TextBuffer secondPart = new TextBuffer();

        private TextBuffer thirdPart = new TextBuffer();

        public FourPartText()
        {
            Reset();
        }

        /// <summary>
        /// Reset runs before the setters, as in the parameterless constructor, so both constructors
        /// put all four buffers through the same first step.
        /// </summary>
        public FourPartText(string first, string second, string third, string fourth)
        {
            Reset();
            SetFirstPart(first);
            SetSecondPart(second);
            SetThirdPart(third);
            SetFourthPart(fourth);
        }

        public void Reset()
        {
            fourthPart.T();
            firstPart.T();
            secondPart.T();
            thirdPart.T();
        }

        public string GetFourthPart()
        {
            return fourthPart.x();
        }

        public void SetFourthPart(string value)
        {
            fourthPart.E(value);
        }

        public string GetFirstPart()
        {
            return firstPart.x();
        }

        public void SetFirstPart(string value)
        {
            firstPart.E(value);
        }

        public string GetSecondPart()
        {
            return secondPart.x();
        }

        public void SetSecondPart(string value)
        {
            secondPart.E(value);
        }

        public string GetThirdPart()
        {
            return thirdPart.x();
        }

        public void SetThirdPart(string value)
        {
            thirdPart.E(value);
        }

        /// <summary>A copy with buffers of its own, so a later Set or Reset on either one leaves the other as it was.</summary>
        public object Clone()
        {
            // The getters go in the constructor's parameter order, so each part lands in its own
            // slot; swapping two arguments would swap those parts in the copy.
            return new FourPartText(GetFirstPart(), GetSecondPart(), GetThirdPart(), GetFourthPart());
        }
    }
}
