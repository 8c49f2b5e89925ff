namespace SyleVik
{
    /// <summary>
    /// Receives the reply to a message posted to a Mailbox.
    /// </summary>
    public delegate void DProcessReply(object reply);
}
