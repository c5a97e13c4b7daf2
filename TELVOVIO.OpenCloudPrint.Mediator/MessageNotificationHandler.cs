/*
 * Receives MediatR text notifications and shows each message as the Text of a WinForms control
 * given at construction. Handle only queues the change onto the control's UI thread, so it returns
 * a completed task at once.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using MediatR;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TELVOVIO.OpenCloudPrint.Mediator
{
    public class MessageNotificationHandler : INotificationHandler<MessageNotification>
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"),
                AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Control _messageControl;
        public MessageNotificationHandler(Control messageControl)
        {
            _messageControl = messageControl;
        }

        public Task Handle(MessageNotification notification, CancellationToken cancellationToken)
        {
            if (_messageControl==null)
            {
                return Task.CompletedTask;
            }
            // BeginInvoke runs the assignment on the thread that owns the control, since Handle
            // may be called from another thread.
            _messageControl?.BeginInvoke(new Action(() => {
                _messageControl.Text = notification.Message;
            }));            
            return Task.CompletedTask;
        }
    }
}
