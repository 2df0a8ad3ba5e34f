/*
 * Carries a Base64 token together with the time used to derive its key.
 */
using System;
using System.Text;

namespace Branebex.Common.Encoder.DES
{
    public class DesModel
    {
        public string token { get; set; }
        public DateTime tm { get; set; }
    }
}
