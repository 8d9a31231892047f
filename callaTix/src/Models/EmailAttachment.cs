namespace callaTix.Models
{
    /// <summary>
    /// A document handed to the Email delegate.
    /// </summary>
    public class EmailAttachment
    {
    }
}
