/*
 * Loads a JSON configuration file into an IConfigurationRoot. It looks in the process's current
 * directory first and falls back to the application base directory.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.IO;


namespace Branebex.Common.Utility
{
    public class Environment
    {
        /// <summary>
        /// 创建Appsettings.json配置IConfigurationBuilder
        /// </summary>
        /// <param name="configFileName"></param>
        /// <returns></returns>
        public static IConfigurationRoot GetConfig(string configFileName)
        {
            string basePath = System.IO.Directory.GetCurrentDirectory();
            //先两个目录下try一下配置文件,xxxx.API的启动目录是其引用的程序集的上一级目录
            if (!File.Exists(Path.Combine(basePath, configFileName)))
            {
                // The fallback directory is not checked. AddJsonFile is not optional here, so
                // Build throws when the file is in neither place.
                basePath = AppDomain.CurrentDomain.BaseDirectory;
            }
            var bld = new ConfigurationBuilder()
                .SetBasePath(basePath)
                .AddJsonFile(configFileName);
            var config = bld.Build();
            return config;
        }
    }
}
