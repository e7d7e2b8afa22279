/*
 * Holds layout state for a page: five flags (enabled, visible, modal, pending and frozen), a width
 * and a height, and header, footer, body and caption text, each kept in a TextBuffer. Each setter
 * overwrites one field with no checks. Reset puts everything back to its start values, and Copy
 * makes a shallow clone.
 */
#region


#endregion

namespace CloudStorage
{
    internal sealed class PageLayout
    {
        private bool enabled;

        private bool visible;

        private bool modal;

        private bool pending;

        private int width;

        private int height;

        private bool frozen;

        /// <summary>
        /// The four text buffers are created with the instance and are not reassigned anywhere in
        /// this class, so the setters and Reset work on these same objects.
        /// </summary>
        private TextBuffer header = new TextBuffer();

        private TextBuffer footer = new TextBuffer();

        private TextBuffer body = new TextBuffer();

        private TextBuffer caption = new TextBuffer();

        public PageLayout()
        {
            // The constructor goes through Reset, so a new instance starts exactly as a reset one
            // does: every flag false and width and height at 0.
            Reset();
        }

        public void Reset()
        {
            enabled = false;
            visible = false;
            modal = false;
            pending = false;
            width = 0;
            height = 0;
            frozen = false;
            header.T();
            footer.T();
            body.T();
            caption.T();
        }

        /// <summary>
        /// Text values live only in the buffers, so there is no separate string field to keep in
        /// step with them.
        /// </summary>
        public string GetHeader()
        {
            return header.x();
        }

        public void SetHeader(string d)
        {
            header.E(d);
        }

        public bool IsEnabled()
        {
            return enabled;
        }

        public void SetEnabled(bool d)
        {
            enabled = d;
        }

        public bool IsVisible()
        {
            return visible;
        }

        public void SetVisible(bool d)
        {
            visible = d;
        }

        public bool IsModal()
        {
            return modal;
        }

        public void SetModal(bool d)
        {
            modal = d;
        }

        public bool IsPending()
        {
            return pending;
        }

        public void SetPending(bool d)
        {
            pending = d;
        }

        public int GetWidth()
        {
            return width;
        }

        /// <summary>
        /// Width and height take any int, including negative values, because no range check is
        /// made.
        /// </summary>
        public void SetWidth(int d)
        {
            width = d;
        }

        public string GetFooter()
        {
            return footer.x();
        }

        public void SetFooter(string d)
        {
            footer.E(d);
        }

        public string GetBody()
        {
            return body.x();
        }

        public void SetBody(string d)
        {
            body.E(d);
        }

        public int GetHeight()
        {
            return height;
        }

        public void SetHeight(int d)
        {
            height = d;
        }

        public bool IsFrozen()
        {
            return frozen;
        }

        public void SetFrozen(bool d)
        {
            frozen = d;
        }

        public string GetCaption()
        {
            return caption.x();
        }

        public void SetCaption(string d)
        {
            caption.E(d);
        }

        public object Copy()
        {
            // MemberwiseClone is shallow. The clone gets its own copies of the flags and sizes but
            // shares the four TextBuffer objects with the original, so a later SetHeader, SetBody
            // or Reset on either one acts on buffers the other also holds.
            return MemberwiseClone();
        }
    }
}
