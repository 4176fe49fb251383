using System;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Shows a hint to the user, with a cancel action or with a button of its own.
    /// </summary>
    public class UIEvent_ShowHint : BaseEvent
    {
        public string title;
        public string body;
        public string buttonText;
        public Action onButton;

        public UIEvent_ShowHint(string title, string body, Action onCancel)
        {
            this.title = title;
            this.body = body;
            this.onButton = onCancel;
        }

        public UIEvent_ShowHint(string title, string body, string buttonText, Action onButton)
        {
            this.title = title;
            this.body = body;
            this.buttonText = buttonText;
            this.onButton = onButton;
        }
    }
}
