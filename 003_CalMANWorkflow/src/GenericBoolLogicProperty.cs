using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A pass/fail statement of a panel (a button's enabled condition, a pass/fail panel's
    /// result), with the title it shows under.
    /// </summary>
    public class GenericBoolLogicProperty : BoolLogicProperty
    {
        private const string GENERIC_KEY = "GenericStatement_Key";

        public GenericBoolLogicProperty(ChildWindowBaseVM parentContext, ChildWindowSaved restoreData)
            : this(parentContext, restoreData, null)
        {
        }

        public GenericBoolLogicProperty(ChildWindowBaseVM parentContext, ChildWindowSaved restoreData, string title)
            : base(parentContext, restoreData)
        {
            if (title != null)
            {
                PropertyTitle = title;
            }
        }

        protected override string GetPropSaveKey()
        {
            return GENERIC_KEY;
        }

        protected override string GetDefaultTitle()
        {
            return Localizer.LOC("PASS_FAIL_LOGIC");
        }
    }
}
