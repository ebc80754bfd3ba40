/*
 * Shows WPF message boxes for callers that work with Windows Forms types. Forms button and icon
 * choices are translated into WPF equivalents, the box is shown either through a dispatcher or
 * directly, and the WPF result is translated back into a Forms DialogResult. The static MainWindow
 * is shared by every instance and by the static helpers: when it is set, boxes are owned by it,
 * otherwise they appear without an owner. The instance methods go through a dispatcher, while
 * ShowEX and ShowTemp show the box on whatever thread calls them.
 */
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
namespace WorkstationUI_WPF
{
    public class CalIOPrompt : IUserInteraction
    {
        /// <summary>
        /// Shared by all instances and static methods; while it is null, every box is shown without
        /// an owner window.
        /// </summary>
        public static System.Windows.Window MainWindow { get; set; }

        public CalIOPrompt()
        {
           
        }

        /// <summary>
        /// Queues the box with BeginInvoke on the application dispatcher and returns at once
        /// without waiting for the user, so nothing about the click reaches the caller. The icon is
        /// converted inside the queued action.
        /// </summary>
        public void ShowUserMessage(string message, string caption = "", MessageBoxIcon boxIcon = MessageBoxIcon.Information)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBoxImage icon = GetMessageBoxImage(boxIcon);
                if (MainWindow != null)
                {
                    MessageBox.Show(CalIOPrompt.MainWindow, message, caption, MessageBoxButton.OK, icon);
                }
                else
                {
                    MessageBox.Show(message, caption, MessageBoxButton.OK, icon);
                }
            }));
        }

        /// <summary>
        /// Blocks the caller until the user closes the box: Dispatcher.Invoke runs the box
        /// synchronously on the dispatcher's thread, and the choice comes back through the captured
        /// local. Both conversions run first on the calling thread, so an unsupported button set
        /// throws before anything is shown.
        /// </summary>
        public DialogResult GetUserResponse(string message, string caption = "", MessageBoxButtons buttonOptions = MessageBoxButtons.OK, MessageBoxIcon boxIcon  = MessageBoxIcon.Information)
        {
            MessageBoxImage WPFIcon = GetMessageBoxImage(boxIcon);
            MessageBoxButton newButtonOptions = GetWFP_ButtonFrom_FormsButton(buttonOptions);

            MessageBoxResult result = MessageBoxResult.Cancel;
            System.Threading.ManualResetEvent dialogClosed = new System.Threading.ManualResetEvent(false);

            if (MainWindow != null)
            {
                // With an owner, the owner's own dispatcher runs the box, so it is shown on the
                // thread that owns MainWindow.
                MainWindow.Dispatcher.Invoke(() =>
                {
                    result = MessageBox.Show(MainWindow, message, caption, newButtonOptions, WPFIcon);
                    dialogClosed.Set();
                });
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    result = MessageBox.Show(message, caption, newButtonOptions, WPFIcon);
                    dialogClosed.Set();
                });
            }
            dialogClosed.WaitOne();
            return GetDialog_FromMessageBoxResponse(result);
        }

        /// <summary>
        /// No dispatcher is involved here: the calling thread runs the modal box and then receives
        /// the Forms equivalent of the WPF result. Buttons and image are already WPF values, so no
        /// conversion step can throw before showing.
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowEX(string message, string header, MessageBoxButton buttonOptions, MessageBoxImage image)
        {
            MessageBoxResult result = MessageBoxResult.None;

            if (MainWindow != null)
            {
               result  = MessageBox.Show(CalIOPrompt.MainWindow, message, header, buttonOptions, image);
            }
            else
            {
               result  = MessageBox.Show(message, header, buttonOptions, image);
            }

            return GetDialog_FromMessageBoxResponse(result);
        }

        /// <summary>
        /// Behaves like ShowEX, but the user's choice is discarded.
        /// </summary>
        public static void ShowTemp(string message, string header, MessageBoxButton buttonOptions, MessageBoxImage image)
        {
            if (MainWindow != null)
            {
                MessageBox.Show(CalIOPrompt.MainWindow, message, header, buttonOptions, image);
            }
            else
            {
                MessageBox.Show(message, header, buttonOptions, image);
            }
        }

        /// <summary>
        /// Holds an entry for all five MessageBoxResult values, so the lookup below succeeds for
        /// any defined WPF result.
        /// </summary>
        static Dictionary<MessageBoxResult, System.Windows.Forms.DialogResult> resultPairs = new Dictionary<MessageBoxResult, System.Windows.Forms.DialogResult>()
        {
            {MessageBoxResult.Cancel, System.Windows.Forms.DialogResult.Cancel },
            {MessageBoxResult.No, System.Windows.Forms.DialogResult.No },
            {MessageBoxResult.None, System.Windows.Forms.DialogResult.None },
            {MessageBoxResult.OK, System.Windows.Forms.DialogResult.OK },
            {MessageBoxResult.Yes, System.Windows.Forms.DialogResult.Yes },
        };

        /// <summary>
        /// AbortRetryIgnore is shown as OK/Cancel, so callers then get OK or Cancel back rather
        /// than Abort, Retry or Ignore. RetryCancel and any other unlisted value throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static MessageBoxButton GetWFP_ButtonFrom_FormsButton(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    return MessageBoxButton.OKCancel;
                case MessageBoxButtons.OK:
                    return MessageBoxButton.OK;
                case MessageBoxButtons.OKCancel:
                    return MessageBoxButton.OKCancel;
                case MessageBoxButtons.YesNo:
                    return MessageBoxButton.YesNo;
                case MessageBoxButtons.YesNoCancel:
                    return MessageBoxButton.YesNoCancel;
                default:
                    throw new ArgumentOutOfRangeException("Message Box Buttons  does not support type " + buttons.ToString());
            }
        }

        /// <summary>
        /// Only a value outside resultPairs, such as an undefined integer cast to MessageBoxResult,
        /// reaches the throw.
        /// </summary>
        public static DialogResult GetDialog_FromMessageBoxResponse(MessageBoxResult result)
        {
            if (resultPairs.ContainsKey(result) )
            {
                return resultPairs[result];
            }
            throw new ArgumentOutOfRangeException("Cannont find match for MessageBoxResult " + result.ToString());
        }

        /// <summary>
        /// Matches on the enum's name rather than its value. Stop and Error share Hand's value,
        /// Warning shares Exclamation's, and Information shares Asterisk's, so ToString may return
        /// any name of such a group. Listing every alias maps each group to one WPF image; for
        /// example, MessageBoxIcon.Error becomes Hand whichever name ToString returns. Unrecognised
        /// names give None.
        /// </summary>
        public static MessageBoxImage GetMessageBoxImage(MessageBoxIcon icon)
        {            

            string type = icon.ToString();

            switch (type)
            {
                case "None":
                  return MessageBoxImage.None;
                case "Hand":
                    return MessageBoxImage.Hand;
                case "Question":
                    return MessageBoxImage.Question;
                case "Exclamation":
                    return MessageBoxImage.Exclamation;
                case "Asterisk":
                    return MessageBoxImage.Asterisk;
                case "Stop":
                    return MessageBoxImage.Hand;
                case "Error":
                    return MessageBoxImage.Hand;
                case "Warning":
                    return MessageBoxImage.Exclamation;
                case "Information":
                    return MessageBoxImage.Asterisk;
                default:
                    return MessageBoxImage.None;
            }
        }


    }
}
