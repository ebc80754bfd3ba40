/*
 * Declares the context scopes Global, which is zero, and Local.
 */
using Cal.CalIO;



namespace CalMAN_Workflow
{
    public enum ContextScopes
    {
        Global = 0,
        Local        
    }
}
