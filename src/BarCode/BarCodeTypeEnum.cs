/*
 * Lists the symbologies a caller can pass to the GenerateBarCode constructor, and the Code 128
 * subset choices.
 */
namespace Branebex.Common.BarCode
{
   public enum BarCodeType
    {
       CodeBar=0,
       Code128=1,
       Code128A=2,
       Code128B=3,
       Code128C=4,
       Code39=5,
       Code39Extended=6,
       Code93=7,
       EAN8=8,
       EAN13=9,
       ISBN=10,
       UPCA=11,
       UPCE=12
    }

   public enum  Code128Type
    {
       Dynamic=0,
       A = 1,
       B = 2,
       C = 3
    
    }
}
