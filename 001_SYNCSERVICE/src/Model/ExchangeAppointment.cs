/*
 * Holds one calendar item's id, mailbox, subject and times, and renders it as a single readable
 * line such as <mailbox> Subject: x, start to end.
 */
using PrisaVel.BLL;
using System;

namespace PrisaVel.Model
{
    public class ExchangeAppointment
    {
        public string Id { get; set; }
        public string Mailbox { get; set; }
        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public override string ToString()
        {
            return $"<{Mailbox}> Subject: {Subject}, {Start} to {End}";
        }
    }
}
