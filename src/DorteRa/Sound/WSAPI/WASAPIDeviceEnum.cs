using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using DorteRa.Sound.COM;

namespace DorteRa.Sound.WSAPI
{
	/// <summary>
	/// WASAPIエンドポイントの情報
	/// </summary>
	public class WASAPIDevice
	{
		public string DeviceId { get; set; }
		public string FriendlyName { get; set; }
		public DEVICE_STATE State { get; set; }
	}

	/// <summary>
	/// WASAPIエンドポイントの列挙
	/// </summary>
	public static class WASAPIDeviceEnum
	{
		private const uint STGM_READ = 0;

		/// <summary>
		/// PKEY_Device_FriendlyName
		/// </summary>
		private static readonly PROPERTYKEY PKEY_Device_FriendlyName =
			new PROPERTYKEY(0xa45c254e, 0xdf1c, 0x4efd, 0x80, 0x20, 0x67, 0xd1, 0x46, 0xa8, 0x50, 0xe0, 14);

		/// <summary>
		/// 録音エンドポイントを列挙します。
		/// </summary>
		/// <param name="stateMask">列挙する状態</param>
		/// <exception cref="IOException">列挙できませんでした。</exception>
		public static IEnumerable<WASAPIDevice> CaptureDevices(DEVICE_STATE stateMask)
		{
			List<WASAPIDevice> list = new List<WASAPIDevice>();
			IMMDeviceEnumerator enumerator = null;
			IMMDeviceCollection collection = null;

			try
			{
				enumerator = new MMDeviceEnumerator() as IMMDeviceEnumerator;
				if (enumerator == null)
				{
					throw new IOException("IMMDeviceEnumeratorが取得できませんでした。");
				}

				enumerator.EnumAudioEndpoints(EDataFlow.eCapture, stateMask, out collection).ThrowComException("EnumAudioEndpoints");

				uint count;
				collection.GetCount(out count).ThrowComException("IMMDeviceCollection.GetCount");

				for (uint i = 0; i < count; i++)
				{
					IMMDevice device;
					collection.Item(i, out device).ThrowComException("IMMDeviceCollection.Item");

					try
					{
						string id;
						device.GetId(out id).ThrowComException("IMMDevice.GetId");

						DEVICE_STATE state;
						device.GetState(out state).ThrowComException("IMMDevice.GetState");

						// A device without a readable name is still listed, under its ID.
						string name = null;
						IPropertyStore store;
						if (device.OpenPropertyStore(STGM_READ, out store) == HResult.S_OK && store != null)
						{
							name = Property.GetString(store, PKEY_Device_FriendlyName);
							Marshal.ReleaseComObject(store);
						}

						list.Add(new WASAPIDevice
						{
							DeviceId = id,
							FriendlyName = name ?? id,
							State = state,
						});
					}
					finally
					{
						Marshal.ReleaseComObject(device);
					}
				}
			}
			catch (COMException e)
			{
				throw new IOException(e.Message, e);
			}
			catch (DllNotFoundException e)
			{
				// COM is not there (for example under Mono on Linux).
				throw new IOException("WASAPIが使用できません。", e);
			}
			catch (NotSupportedException e)
			{
				throw new IOException("WASAPIが使用できません。", e);
			}
			catch (InvalidCastException e)
			{
				throw new IOException("WASAPIが使用できません。", e);
			}
			finally
			{
				if (collection != null)
				{
					Marshal.ReleaseComObject(collection);
				}

				if (enumerator != null)
				{
					Marshal.ReleaseComObject(enumerator);
				}
			}

			return list;
		}
	}
}
