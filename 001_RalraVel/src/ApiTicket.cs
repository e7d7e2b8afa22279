/*
 * Holds the ticket and CSRF token that Login fills, plus the UTC time of the last refresh.
 * IsExpiredOrExpiringSoon treats the ticket as stale from five minutes before CreatedAt +
 * TokenLifetime (two hours by default), and always when it was never stamped.
 */
using System;

namespace RalraVel
{
    public class ApiTicket
    {
        public string CSRFPreventionToken { get; set; }
        public string ticket { get; set; }
        public string username { get; set; }
        public DateTime CreatedAt { get; set; }
        public TimeSpan TokenLifetime { get; set; }
        public ApiTicket()
        {
            CSRFPreventionToken = "";
            ticket = "";
            username = "";
            CreatedAt = DateTime.MinValue;
            TokenLifetime = TimeSpan.FromHours(2);
        }
        public bool IsExpiredOrExpiringSoon()
        {
            if (CreatedAt == DateTime.MinValue)
                return true;

            var expirationTime = CreatedAt.Add(TokenLifetime);
            var timeRemaining = TimeSpan.FromMinutes(5);

            // Compares against UtcNow, matching MarkAsRefreshed. Example: stamped at 10:00 UTC
            // with the default lifetime, the ticket counts as stale from 11:55.
            return DateTime.UtcNow >= expirationTime.Subtract(timeRemaining);
        }
        public void MarkAsRefreshed()
        {
            CreatedAt = DateTime.UtcNow;
        }
    }
}
