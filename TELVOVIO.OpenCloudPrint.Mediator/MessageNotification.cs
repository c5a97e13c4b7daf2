/*
 * MediatR notification carrying one text message for MessageNotificationHandler to display.
 */
using MediatR;

namespace TELVOVIO.OpenCloudPrint.Mediator
{
    public class MessageNotification:INotification
    {
        public string Message { get; set; }
    }
}
