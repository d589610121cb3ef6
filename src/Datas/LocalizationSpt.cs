/*
 * Serializable data record for a localization suggestion: a text index, language, player, like and
 * dislike vote counts, and suggested text.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;

#pragma warning disable 0649

namespace Datas
{
	[Serializable]
	public class LocalizationSpt : MFData
	{
		public ObscuredString ic;//Index
		public ObscuredString langCode;//LanguageCode
		public ObscuredInt playerId;//PlayerId
		public ObscuredInt voteLike;
		public ObscuredInt voteHate;
		public ObscuredString suggestion;
	}
}
