/*
 * Parses an action string of the form Agent.Command(param, ...) into an agent, a command name and
 * parameters. It also carries the contexts, the cancel container and the completion callback that
 * the queue needs to run the action. Parameters holds the raw arguments, except that each one
 * naming a data field is replaced by that field's current value. Example: "SOURCE.PATTERN( 50 )"
 * gives agent SOURCE, command PATTERN and raw parameter "50".
 */
using System;
using Cal.CalDB;
using CalAppPlatform;
using Cal.CalIO;
using System.Threading;

namespace CalMAN_Workflow
{
    public class DecodedAppAction : IAppAction, IAppActionCommand
    {
        readonly ActionAgents _Agent;
        readonly string[] _RawParameters;
        readonly string[] _Parameters;
        readonly string originalString;

        public ActionAgents Agent { get { return _Agent; } }
        public string[] RawParameters { get { return _RawParameters; } }
        public string[] Parameters { get { return _Parameters; } }
        public AppActionContainer Container { get; private set; }
        public CalAppContext CurrentAppContext { get; private set; }
        public CalContext IO_Context {get; private set;}
        public string Command { get; private set; }
        public SendOrPostCallback CompletedCallback { get; private set; }
        public bool Async { get; private set; }

        /// <summary>
        /// Without an explicit container each action gets its own, so its cancel state is not
        /// shared with any other action.
        /// </summary>
        public DecodedAppAction(string actionString, CalAppContext theAppContext, CalContext IO_Context, SendOrPostCallback onCompletedAction)
            : this(actionString, new AppActionContainer(), theAppContext, IO_Context, onCompletedAction)
        {
        }

        public DecodedAppAction(string actionString, AppActionContainer container, CalAppContext theAppContext, CalContext IO_Context, SendOrPostCallback onCompletedAction)
        {
            originalString = actionString.Trim();
            Container = container;
            CurrentAppContext = theAppContext;
            this.IO_Context = IO_Context;
            string commandPhrase = ParseOutAgent(originalString, out _Agent);
            Command = ParseOutParameters(commandPhrase, out _RawParameters);
            _Parameters = new string[_RawParameters.Length];

            // Without both contexts there is nothing to resolve against, so Parameters becomes the
            // same array as RawParameters.
            if (theAppContext != null && IO_Context != null)
            {
                for (int i = 0; i < _RawParameters.Length; i++)
                {
                    _Parameters[i] = _RawParameters[i];

                    try
                    {
                        string resultString;
                        if (ActionBase.TryGetDataFieldValueAsString(new BasicDataFieldProviderSource(theAppContext, IO_Context), _Parameters[i], out resultString))
                        {
                            _Parameters[i] = resultString;
                        }
                    }
                    catch
                    {
                        // A throwing lookup falls back to the raw text, so one bad argument does
                        // not fail the whole decode.
                        _Parameters[i] = _RawParameters[i];
                    }
                }
            }
            else
            {
                _Parameters = _RawParameters;
            }

            // Only the exact text METER.STOP, in any letter case, is marked Async and so bypasses
            // the queue.
            if (originalString.ToUpper() == "METER.STOP")
            {
                Async = true;
            }

            CompletedCallback = onCompletedAction;
        }

        string ParseOutAgent(string text, out ActionAgents agent)
        {
            agent = ActionAgents.NOAGENT;
            string workingString = "";
            if (String.IsNullOrWhiteSpace(text))
            {
                return workingString;
            }

            int indexOfDot = text.IndexOf(".");
            // A dot at position 0, or no dot at all, leaves the agent NOAGENT and returns an empty
            // phrase. An unknown agent name still yields the text after the first dot.
            if (indexOfDot > 0)
            {
                ActionAgents tmpAgent;
                if (AppUtility.EnumTryParse(text.Substring(0, indexOfDot), out tmpAgent))
                {
                    agent = tmpAgent;
                }
                workingString = text.Substring(indexOfDot + 1, text.Length - indexOfDot - 1);
            }

            return workingString;
        }

        string ParseOutParameters(string fullCommandString, out string[] parameters)
        {
            parameters = new string[] {};

            char[] tokens = new char[] { '(', ',', ')' };
            if (String.IsNullOrEmpty(fullCommandString))
            {
                return "";
            }

            // Splitting on parentheses and commas drops empty pieces. "CMD()" has no parameters,
            // "CMD(a,,b)" gives a and b, and any text after the closing parenthesis becomes one
            // more parameter.
            string[] parts = fullCommandString.Split(tokens, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 0)
            {
                return "";
            }

            if (parts.Length > 1)
            {
                int partsCount = parts.Length - 1;
                parameters = new string[partsCount];
                Array.Copy(parts, 1, parameters, 0, partsCount);
            }

            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = parameters[i].Trim();
            }

            return parts[0];
        }

        public bool Validate()
        {
            // A decode is usable only when an agent was recognised and a command name remained.
            return Agent != ActionAgents.NOAGENT && !String.IsNullOrWhiteSpace(Command);
        }

        /// <summary>
        /// Hands the callback to the caller and clears it, so the queue's finally block no longer
        /// invokes it and the caller becomes responsible for completion.
        /// </summary>
        public SendOrPostCallback CopyAndClearCallback()
        {
            SendOrPostCallback tmp = CompletedCallback;
            CompletedCallback = null;
            return tmp;
        }

        public override string ToString()
        {
            return base.ToString() + originalString;
        }
    }
}
