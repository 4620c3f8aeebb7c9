using System.Collections.Generic;
using BraroNia.Services.Accounts.Sdk;

namespace BraroNia.Services.Accounts.Localize
{
    /// <summary>
    /// Maps LegacyErrCode values to Chinese player-facing messages. Codes are cast from raw
    /// integers, so the table keys on numeric value, not on enum member names.
    /// </summary>
    public class ErrCodeLocalize
    {
        /// <summary>
        /// Public and mutable, so callers may add or replace entries at runtime. Keys must be
        /// unique: a duplicate key in this initializer throws when the type is first initialized.
        /// The ranges are 0–11, 100–149 and 9000–9005, with gaps in the last range.
        /// </summary>
        public static Dictionary<LegacyErrCode, string> err2Message = new Dictionary<LegacyErrCode, string>
        {
            {(LegacyErrCode)(0), "连接失败，请稍后再尝试"},
            {(LegacyErrCode)(1), "成功"},
            {(LegacyErrCode)(2), "未知错误"},
            {(LegacyErrCode)(3), "超出了有效时间范围，请联系客服人员寻求更多支持"},
            {(LegacyErrCode)(4), "未找到"},
            {(LegacyErrCode)(5), "服务器连接失败，请稍后再试"},
            {(LegacyErrCode)(6), "该操作过于频繁，请稍后再试"},
            {(LegacyErrCode)(7), "数据已存在"},
            {(LegacyErrCode)(8), "版本不一致"},
            {(LegacyErrCode)(9), "解析错误"},
            {(LegacyErrCode)(10), "没验证过邮箱的账户"},
            {(LegacyErrCode)(11), "不可进行此操作，请联系客服人员以寻求更多支持"},
            {(LegacyErrCode)(100), "您输入的密码有误, 请重新尝试"},
            {(LegacyErrCode)(101), "账号与密码不匹配"},
            {(LegacyErrCode)(102), "您的账号已冻结了"},
            {(LegacyErrCode)(103), "您输入的账号已存在，请直接登录"},
            {(LegacyErrCode)(104), "您输入的账号格式有误，请输入正确的邮箱格式"},
            {(LegacyErrCode)(105), "您输入的密码格式有误，请输入正确格式的密码"},
            {(LegacyErrCode)(106), "注册信息格式有误"},
            {(LegacyErrCode)(107), "该数据已经被其他平台占用"},
            {(LegacyErrCode)(108), "该账号已经存在绑定数据"},
            {(LegacyErrCode)(109), "没有空闲的游戏服务器"},
            {(LegacyErrCode)(110), "中心服务器出错"},
            {(LegacyErrCode)(111), "登录服务器出了问题，待会儿再来试试吧"},
            {(LegacyErrCode)(112), "找不到网关"},
            {(LegacyErrCode)(113), "未找到游戏服务器"},
            {(LegacyErrCode)(114), "未找到战斗服务器"},
            {(LegacyErrCode)(115), "未找到聊天服务器"},
            {(LegacyErrCode)(116), "未找到文件服务器"},
            {(LegacyErrCode)(117), "未找到好友服务器"},
            {(LegacyErrCode)(118), "未找到存档服务器"},
            {(LegacyErrCode)(119), "未找到分配服务器"},
            {(LegacyErrCode)(120), "未找到Sdk服务器"},
            {(LegacyErrCode)(121), "令牌验证错误，请联系客服人员以寻求更多支持"},
            {(LegacyErrCode)(122), "当前帐号未创建角色"},
            {(LegacyErrCode)(123), "签名失败，请联系客服人员以寻求更多支持"},
            {(LegacyErrCode)(124), "存档上传失败"},
            {(LegacyErrCode)(125), "未找到记录"},
            {(LegacyErrCode)(126), "当前设备已经绑定了一个账号"},
            {(LegacyErrCode)(127), "绑定数量受限"},
            {(LegacyErrCode)(128), "未找到该账号的存档信息"},
            {(LegacyErrCode)(129), "已经认领过了"},
            {(LegacyErrCode)(130), "平台不匹配"},
            {(LegacyErrCode)(131), "所登录的服务器不匹配"},
            {(LegacyErrCode)(132), "游戏信息设置失败"},
            {(LegacyErrCode)(133), "名称格式错误"},
            {(LegacyErrCode)(134), "创建角色失败"},
            {(LegacyErrCode)(135), "已尝试发送邮件，请去邮箱查验"},
            {(LegacyErrCode)(136), "登录排队人数过多，请稍后重试"},
            {(LegacyErrCode)(137), "手机号未验证"},
            {(LegacyErrCode)(138), "邮箱未验证"},
            {(LegacyErrCode)(139), "邮件无法送达该邮箱"},
            {(LegacyErrCode)(140), "邮箱格式错误"},
            {(LegacyErrCode)(141), "账户未找到"},
            {(LegacyErrCode)(142), "绑定次数已达最大值"},
            {(LegacyErrCode)(143), "修改次数已达最大值"},
            {(LegacyErrCode)(144), "未找到该账户"},
            {(LegacyErrCode)(145), "绑定冲突"},
            {(LegacyErrCode)(146), "网络异常，请稍后尝试"},
            {(LegacyErrCode)(147), "发送验证码过于频繁，请稍后尝试"},
            {(LegacyErrCode)(148), "此功能暂时关闭"},
            {(LegacyErrCode)(149), "手机号格式错误"},
            {(LegacyErrCode)(9000), "云端存档损坏，请联系客服人员以寻求更多支持"},
            {(LegacyErrCode)(9001), "操作频繁，请稍后再试"},
            {(LegacyErrCode)(9002), "服务器异常，请稍后重新登录"},
            {(LegacyErrCode)(9005), "存档完整性校验异常，请稍后重试"}
        };

        /// <summary>
        /// Never returns null for a listed code. An unlisted code falls back to the enum's
        /// ToString, which is the member name, or the bare number if no member has that value.
        /// </summary>
        public static string GetMessage(LegacyErrCode errCode)
        {
            // ContainsKey followed by the indexer does two lookups. TryGetValue would keep the
            // same behaviour with one.
            if (err2Message.ContainsKey(errCode))
            {
                return err2Message[errCode];
            }

            return errCode.ToString();
        }
    }
}
