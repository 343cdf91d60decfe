using UnityEngine;

// A browsed alliance's members fill g.gl.AllianceMember/AllianceMemberNum (RankVC's reply of get_alliance_member), which
// also hold the player's own alliance (the chat header, the alliance screens): the own ones are kept aside meanwhile.
public partial class RankVC
{
	Global.alliance_member[] own_alliance_member;
	int own_alliance_member_num;

	/// <summary>
	/// Only the first reply keeps the own list. Later replies write into the fresh array of the
	/// same length.
	/// </summary>
	void KeepOwnAlliance()
	{
		if (own_alliance_member != null)
			return;
		own_alliance_member = g.gl.AllianceMember;
		own_alliance_member_num = g.gl.AllianceMemberNum;
		g.gl.AllianceMember = System.Array.ConvertAll (own_alliance_member, m => new Global.alliance_member ());
	}

	/// <summary>
	/// Puts the own alliance back only if it was kept aside.
	/// </summary>
	void OnDestroy()
	{
		if (own_alliance_member == null)
			return;
		g.gl.AllianceMember = own_alliance_member;
		g.gl.AllianceMemberNum = own_alliance_member_num;
	}
}
