/*
 * Builds layered keyword sets by constructor chaining. The ID tag macro adds name, reservation
 * title, station, current date and program keys, and each subclass adds more, ending with the
 * command line macro's path, retry and image keys. The pipe macro starts from the base class and
 * carries only date, tag and path keys.
 */
using System;
using DorteRa.Sound;
using DorteRa.Core;
using DorteRa.Core.Radio;

namespace radika
{
	public class RadikaIDTagReplaceMacro : BaseRadikaReplaceMacro
	{
		public RadikaIDTagReplaceMacro(String stationName, string scTitle, RadioProgram radioProgram)
		{
			// A missing station name throws, which ensures the last fallback in each name chain is
			// non-empty.
			if (String.IsNullOrEmpty(stationName)) throw new ArgumentNullException("stationName");
			string sc = scTitle;
            String name1 = sc;
			// NAM prefers the reservation title, then the program title, then the station name; an
			// empty scTitle with program title News gives News.
			if (String.IsNullOrEmpty(name1) && radioProgram != null)
				name1 = radioProgram.Title;
			if (String.IsNullOrEmpty(name1))
				name1 = stationName;
			if (String.IsNullOrEmpty(name1))
				name1 = stationName;
			AddReplaceKeyword("NAM", name1, "名前.名前1", "予約名がある場合予約名\r\n予約名が無い場合番組名\r\n番組名が無い場合局名");

			// NA3 swaps the first two steps, so program title News wins over reservation title
			// Morning.
			String name3 = null;
			if (radioProgram != null)
				name3 = radioProgram.Title;
			if (String.IsNullOrEmpty(name3))
				name3 = sc;
			if (String.IsNullOrEmpty(name3))
				name3 = stationName;
			if (String.IsNullOrEmpty(name3))
				name3 = stationName;
			AddReplaceKeyword("NA3", name3, "名前.名前3", "番組名がある場合番組名\r\n番組名が無い場合予約名\r\n予約名が無い場合局名");

			AddReplaceKeyword("STI", scTitle, "予約名", "予約名に置き換えます");
			AddReplaceKeyword("STA", stationName, "局.局名", "局名に置き換えます。");

			// Date keys use the time of construction, not a time passed in by the caller.
			AddDateTimeMacro(System.DateTime.Now);
			AddRadioProgramMacro(radioProgram);

		}

	}


	public class RadikaIDTagTitleReplaceMacro : RadikaIDTagReplaceMacro
	{
		public RadikaIDTagTitleReplaceMacro(String stationName, String scTitle, AudioTag tag, RadioProgram radioProgram)
			: base(stationName, scTitle, radioProgram)
		{
			AddIDTagMacro(tag);

		}

	}

	public class RadikaFileNameReplaceMacro : RadikaIDTagReplaceMacro
	{
		public RadikaFileNameReplaceMacro(String stationName, String scTitle, AudioTag tag, RadioProgram radioProgram)
			: base(stationName, scTitle, radioProgram)
		{
			// NA2 prefers the tag title over the program title, then falls back to the station
			// name.
			String name2 = tag != null ? tag.Title : null;
			if (String.IsNullOrEmpty(name2) && radioProgram != null)
				name2 = radioProgram.Title;
			if (String.IsNullOrEmpty(name2))
				name2 = stationName;
			if (String.IsNullOrEmpty(name2))
				name2 = stationName;
			AddReplaceKeyword("NA2", name2, "名前.名前2", "タグタイトルがある場合タグタイトル\r\nタグタイトルが無い場合番組名\r\n番組名が無い場合局名");
			AddIDTagTitleMacro(tag);
			AddIDTagMacro(tag);
		}
	}

    public class RadikaCommandLineReplaceMacro : RadikaFileNameReplaceMacro
    {
        public RadikaCommandLineReplaceMacro(String stationName, String scTitle, AudioTag tag, RadioProgram radioProgram, String filePath, int retry,String stationImageURL)
            : base(stationName, scTitle, tag, radioProgram)
        {
            AddPathMacro(filePath);
			AddReplaceKeyword("RET", retry.ToString(), "リトライ数", "リトライした回数");
            AddImageMacro(radioProgram, stationImageURL);
        }
    }

	public class RadikaPipeReplaceMacro : BaseRadikaReplaceMacro
	{
		public RadikaPipeReplaceMacro(AudioTag tag, String filePath)
		{
			AddDateTimeMacro(System.DateTime.Now);
			AddIDTagTitleMacro(tag);
			AddIDTagMacro(tag);
			AddPathMacro(filePath);
		}
	}
}
