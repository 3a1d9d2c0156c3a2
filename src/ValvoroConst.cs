namespace ValvoroConstant
{
    /// <summary>
    /// 与终端之间的消息名
    /// </summary>
    public static class ValvoroConst
    {
        /// <summary>
        /// These values are compared as message names, so they must stay identical on both sides.
        /// </summary>
        public const string cmd_MsgReviewPainter = "com.ixroria.smartclass.msg.MsgReviewPainter";
        public const string cmd_MsgVote = "com.ixroria.smartclass.msg.MsgVote";
        public const string cmd_MsgScreenshot = "com.ixroria.smartclass.msg.MsgScreenshot";
    }
}
