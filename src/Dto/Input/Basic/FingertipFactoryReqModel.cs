namespace TelriDor.MiniAppService.Dto.Input.Basic
{
	using global::System;
	using global::System.Linq.Expressions;

	/// <summary>
	/// Envelope sent to the ERP side: Content is the AES-encrypted, Base64 body and Sign covers all
	/// fields, so every field must be final before signing.
	/// </summary>
	public class FingertipFactoryReqModel
	{
		/// <summary>
		/// 应用唯一标识 应用的唯一标识
		/// </summary>
		public string AppId { get; set; }

		/// <summary>
		/// 签名 对所有参数进行签名的字符串 
		/// </summary>
		public string Sign { get; set; }

		/// <summary>
		/// 版本号 到哪个版本，取值版本号类似:7.00.8831.00001
		/// </summary>
		public string Version { get; set; }

		/// <summary>
		/// 大版本名称 S1或者S3
		/// </summary>
		public string Protag { get; set; }

		/// <summary>
		/// 子版本名称 123或者We等
		/// </summary>
		public string Prover { get; set; }

		/// <summary>
		/// 请求时间戳 格式yyyyMMddHHmmss
		/// </summary>
		public string Timestamp { get; set; }

		/// <summary>
		/// 随机数，16位16进制，生成规则参考随机数生成算法
		/// </summary>
		public string Random { get; set; }

		/// <summary>
		/// Http body 体，JSON格式 先对Http body进行AES加密，然后再进行Base64编码
		/// </summary>
		public string Content { get; set; }
		/// <summary>
		/// 字符集编码 如:UTF-8
		/// </summary>
		public string Charset { get; set; } = "UTF-8";
	}
}
