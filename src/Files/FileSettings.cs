namespace Branebex.Common.Files
{
    /// <summary>
    /// 文件配置
    /// </summary>
    public class FileSettings
    {
        /// <summary>
        /// 文件存放路径
        /// </summary>
        public string FilePath { get; set; }
    }
}
