// Stands in for the mail and SMS gateways of the sign-in service: what would be sent is kept here
// and printed to the console.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraroNia.Stubs.Server
{
    /// <summary>
    /// One text or mail. Code is set for a verification code, Link for a mailed link.
    /// </summary>
    public class OutboxMessage
    {
        public string To { get; set; }
        public string Channel { get; set; }   // "sms" or "mail"
        public string Purpose { get; set; }   // "verification", "register", "change-email", "reset-password"
        public string Text { get; set; }
        public string Code { get; set; }
        public string Link { get; set; }

        public override string ToString() => $"[outbox] {Channel} to {To} ({Purpose}): {Text}";
    }

    public class Outbox
    {
        private readonly List<OutboxMessage> _messages = new List<OutboxMessage>();

        public bool Print { get; set; } = true;

        internal void Send(OutboxMessage message)
        {
            lock (_messages) _messages.Add(message);
            if (Print) Console.WriteLine(message);
        }

        /// <summary>The latest message to that phone or address, or null.</summary>
        public OutboxMessage LastTo(string to)
        {
            lock (_messages)
                return _messages.LastOrDefault(m => string.Equals(m.To, to?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The latest code sent to that phone or address, or null.</summary>
        public string LastCode(string to)
        {
            lock (_messages)
                return _messages.LastOrDefault(m => m.Code != null && string.Equals(m.To, to?.Trim(), StringComparison.OrdinalIgnoreCase))?.Code;
        }

        /// <summary>The latest link mailed to that address, or null.</summary>
        public string LastLink(string to)
        {
            lock (_messages)
                return _messages.LastOrDefault(m => m.Link != null && string.Equals(m.To, to?.Trim(), StringComparison.OrdinalIgnoreCase))?.Link;
        }

        public void Clear()
        {
            lock (_messages) _messages.Clear();
        }
    }
}
