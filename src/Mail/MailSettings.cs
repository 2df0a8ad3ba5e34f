namespace Branebex.Common.Mail
{
    /// <summary>
    /// 邮箱配置
    /// </summary>
    public class MailSettings
    {
        /// <summary>
        /// smtp服务器
        /// </summary>
        public string SMTPServer { get; set; }
        /// <summary>
        /// smtp端口
        /// </summary>
        public int? SMTPPort { get; set; }
        /// <summary>
        /// smtp是否启用加解密连接，只适用于服务器与smtp服务器之间的数据加解密，无法保证全链路加解密
        /// </summary>
        public bool? SMTPIsSSL { get; set; }
        /// <summary>
        /// pop3服务器
        /// </summary>
        public string Pop3Server { get; set; }
        /// <summary>
        /// pop3端口
        /// </summary>
        public int? Pop3Port { get; set; }
        /// <summary>
        /// 是否启用Pop3加解密通讯
        /// </summary>
        public bool? Pop3IsSSL { get; set; }
        /// <summary>
        /// 邮箱账户
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
    }
}
