namespace DorteRa.Sound
{
	/// <summary>
	/// 1チャンネル分の音量 (0.0～1.0)
	/// </summary>
	public class Peak
	{
		/// <summary>
		/// 現在の音量
		/// </summary>
		public double Level { get; set; }

		/// <summary>
		/// 減衰しながら蓄積された音量
		/// </summary>
		public double LevelRate { get; set; }

		/// <summary>
		/// 最大音量
		/// </summary>
		public double MaxLevel { get; set; }
	}
}
