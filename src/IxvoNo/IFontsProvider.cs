/*
 * Font lookup where size and language may each be left null; also reports liveness.
 */
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo
{
	public interface IFontsProvider : Destroyable
	{
		Font GetFont(short? fontSize, Language? language);		
    }
}
