/*
 * Holds a Base64 DES token and the time whose fields derive its key.
 */
using System;

namespace Branebex.Common.DES
{
    public class DesModel
    {
        public string token { get; set; }
        public DateTime tm { get; set; }
    }
}
