namespace MonitoringInput.Distribute
{
    public static class MemberHelper
    {
        /// <summary>
        /// Editor code of the subtree of a node that may change its own subtree: the node's full code.
        /// </summary>
        public static string GetSubtreeEditorCode(string codePrefix, string code)
        {
            return Member.GetCodeWithPrefix(codePrefix, code);
        }
    }
}
