namespace EllaVanLib
{
	/// <summary>Texts and formats of the shared dialogs.</summary>
	public static class ResourceEx
	{
		public static readonly string STR_BTN_OK = "OK";
		public static readonly string STR_BTN_CANCEL = "Cancel";
		/// <summary>Time of day of the report delivery: 24-hour clock.</summary>
		public static readonly string STR_DELIVERY_TIME_FORMAT = "HH:mm";
		/// <summary>Time of the task for US English: 12-hour clock.</summary>
		public static readonly string STR_TIME_TASK_USF_FORMAT = "hh:mm tt";
		public static readonly string STR_TIME_TASK_FORMAT = "HH:mm";
		public static readonly string STR_SSL_CONNECTION_MODE_USING_TOOLTIP = "SSL: the mail server connection is encrypted after it starts (STARTTLS); implicit: it is encrypted from the start.";
	}
}
