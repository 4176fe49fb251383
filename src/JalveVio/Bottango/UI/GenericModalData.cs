namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Title and body of a modal that only informs the user.
    /// </summary>
    public class GenericModalData
    {
        public string titleText;
        public string bodyText;

        public GenericModalData(string titleText, string bodyText)
        {
            this.titleText = titleText;
            this.bodyText = bodyText;
        }
    }
}
