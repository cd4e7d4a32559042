namespace NorleRel.Log
{
    /// <summary>
    /// 界面文字
    /// </summary>
    public static class Dict
    {
        public const string AppError = "程序错误";
    }
}
