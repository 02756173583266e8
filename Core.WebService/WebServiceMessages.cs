namespace Welririx.Resources
{
    /// <summary>
    /// The texts the web services give clients (the generated services import this namespace).
    /// </summary>
    public static class WebServiceMessages
    {
        public const string InvalidTicket = "The ticket is not valid or has expired: log in again.";
    }
}
