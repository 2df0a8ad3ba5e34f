/*
 * Shared Chinese user messages for submit, save and delete results, plus date and time format
 * strings.
 */
namespace Branebex.Common
{
    public class MsgConsts
    {
        public const string SubmitSuccessfully = "提交成功!";
        public const string SubmitFailure = "提交失败!";

        public const string SaveSuccessfully = "保存成功!";
        public const string SaveFailure = "保存失败!";

        public const string DelSuccessfully = "删除成功!";
        public const string DelFailure = "删除失败!";

        /// <summary>
        /// HH gives a 24-hour clock, so these strings never include an AM or PM marker.
        /// </summary>
        public const string fullDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        public const string dateFormat = "yyyy-MM-dd";
        public const string timeFormat = "HH:mm:ss";
    }
}
