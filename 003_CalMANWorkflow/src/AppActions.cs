using System;
using System.Collections.Generic;
using System.Threading;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Feeds action strings from buttons and layouts into the action queue. A string holds one or
    /// more actions split by ';', each "AGENT.Command(params)"; actions that do not validate are
    /// skipped.
    /// </summary>
    public static class AppActions
    {
        static readonly string[] actionSeparator = new string[] { ";" };

        /// <summary>
        /// Queues the actions of a layout or workflow component. All actions of one string share
        /// a container, so a failed display action cancels the rest of them.
        /// </summary>
        public static void PerformAction(string actionString, CalAppContext appContext, CalContext IO_Context)
        {
            QueueActions(actionString, new AppActionContainer(), appContext, IO_Context, null);
        }

        /// <summary>
        /// Queues the actions of a button. When the last one has run, the button leaves its
        /// in-action state.
        /// </summary>
        public static void PerfomButtonAction(string actionString, AppActionContainer container, CalAppContext appContext, CalContext IO_Context, ActionButtonWindow button)
        {
            QueueActions(actionString, container, appContext, IO_Context, (object blank) =>
            {
                if (button != null)
                {
                    CalAppPlatform.CalUISync.Instance.DoPostAsync_((object state) => { button.InAction = false; });
                }
            });
        }

        static void QueueActions(string actionString, AppActionContainer container, CalAppContext appContext, CalContext IO_Context, SendOrPostCallback onCompleted)
        {
            if (String.IsNullOrWhiteSpace(actionString))
            {
                return;
            }

            List<string> validActions = new List<string>();
            foreach (string singleAction in actionString.Split(actionSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                if (new DecodedAppAction(singleAction, container, null, null, null).Validate())
                {
                    validActions.Add(singleAction);
                }
            }

            // Only the last action carries the callback, so it runs once all of them are done.
            for (int i = 0; i < validActions.Count; i++)
            {
                SendOrPostCallback callback = i == validActions.Count - 1 ? onCompleted : null;
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction(validActions[i], container, appContext, IO_Context, callback));
            }

            if (validActions.Count == 0 && onCompleted != null)
            {
                onCompleted(null);
            }
        }

        /// <summary>
        /// The built-in image for a button whose first action is, for example, METER.READALL
        /// (METER_READALL) or WORKFLOW.NEXT (WORKFLOW_NEXT). Other actions keep the default image.
        /// </summary>
        public static WorkflowImage GetDefaultImagePath(string actionString, WorkflowBase workflow)
        {
            NamedWorkflowImages images = workflow.NamedImages;
            if (String.IsNullOrWhiteSpace(actionString))
            {
                return images.BUTTON_DEFAULT;
            }

            DecodedAppAction action = new DecodedAppAction(actionString.Split(actionSeparator, StringSplitOptions.RemoveEmptyEntries)[0], null, null, null);
            string imageName = null;
            switch (action.Agent)
            {
                case ActionAgents.METER:
                    imageName = "METER_" + action.Command.ToUpper();
                    break;
                case ActionAgents.WORKFLOW:
                    imageName = action.Command.ToUpper() == "GET_LAYOUT_HELP" ? "HELP" : "WORKFLOW_" + action.Command.ToUpper();
                    break;
                case ActionAgents.DISPLAYACTION:
                    if (action.Command.ToUpper() == "COMMITDISPLAYCONTROLS")
                    {
                        imageName = "DISPLAY_COMMIT";
                    }
                    else if (action.Command.ToUpper().StartsWith("AUTO_CAL"))
                    {
                        imageName = "DISPLAY_AUTOCAL";
                    }
                    break;
            }

            if (imageName != null)
            {
                System.Reflection.PropertyInfo imageProperty = typeof(NamedWorkflowImages).GetProperty(imageName);
                if (imageProperty != null && imageProperty.GetValue(images, null) != null)
                {
                    return imageProperty.GetValue(images, null) as WorkflowImage;
                }
            }
            return images.BUTTON_DEFAULT;
        }
    }
}
