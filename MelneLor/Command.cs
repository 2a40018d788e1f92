using System.Linq;

namespace MelneLor
{
	/// <summary>
	/// Members are numbered by position from 0, so inserting one shifts every later value.
	/// </summary>
	enum Command
	{
		Initial = 0,
		GetVersion,
		GetSerial,
		StartSign,  //3
		SetLogoImage,  //4
		Abort,  //5
		UnInitial,  //6
		SignEnd, //command from server  //7
		StartRating, //8
		RatingEnd, //command from server  //9
		Fingerprint, //command from server  //10
		ClearCurrentFingerprint,  //11
	}
}
