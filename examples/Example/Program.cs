/*
 * Calls each library helper once and prints the result. It encrypts and decrypts a string with one
 * key, round-trips an Order through JSON, creates a token and checks it with the same system code
 * and secret, and builds a Code 128 barcode that is printed through EncodeValue and saved as a PNG
 * image.
 */
using System;
using System.Drawing.Imaging;
using Branebex.Common;
using Branebex.Common.BarCode;
using Branebex.Common.JSON;
using Branebex.Common.ServiceToken;
using Branebex.Common.Utility;

namespace Example
{
    public class Order
    {
        public string Number { get; set; }
        public decimal Amount { get; set; }
        public string Remark { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            var secret = AES.EncryptDES("hello, back end", "12345678");
            Console.WriteLine("DES encrypted:   " + secret);
            Console.WriteLine("DES decrypted:   " + AES.DecryptDES(secret, "12345678"));
            Console.WriteLine("Function.DES:    " + Function.DESEncrypt("order-42"));

            var json = new Order { Number = "A-42", Amount = 19.9m }.ToJson();
            Console.WriteLine("JSON:            " + json);
            Console.WriteLine("JSON back:       " + json.JsonToObject<Order>().Number);

            var token = TokenCombiner.CreateToken("crm", "secret");
            var error = TokenCombiner.CheckTokenBySystemCode(token.Token, "crm", token.TimeStamp, "secret");
            // A null error means the token passed the check; otherwise the error's message is
            // printed.
            Console.WriteLine("Token:           " + token.Token + (error == null ? " (valid)" : " (" + error.ErrorMessage + ")"));

            Console.WriteLine("Code128 pattern: " + BarCodeFactory.CreateBarCard(BarCodeType.Code128, "A-42").EncodeValue);
            // The using block disposes the image after it has been saved to barcode.png in the
            // working directory.
            using (var image = new GenerateBarCode(300, 80, "A-42", BarCodeType.Code128B) { IncludeLabel = true }.GetImage())
            {
                image.Save("barcode.png", ImageFormat.Png);
                Console.WriteLine("Barcode image:   barcode.png, " + image.Width + "x" + image.Height);
            }
        }
    }
}
