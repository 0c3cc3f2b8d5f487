namespace DorteRa.Sound
{
	/// <summary>
	/// サウンド入力デバイスの項目 (Name, ID)
	/// </summary>
	/// <remarks>
	/// The same shape as BaseSoundBufferStream.DeviceItem, so it derives from it and either can
	/// be listed where the other is expected.
	/// </remarks>
	public class SoundDeviceItem : BaseSoundBufferStream.DeviceItem
	{
	}
}
