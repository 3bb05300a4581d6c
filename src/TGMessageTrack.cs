/*
 * A timeline track that shows its Text as a narration message through TGWndOpenHelper when it
 * starts and hides the narration when it ends. Tracks of type Balloon have no effect in Start or
 * End. Clone uses CloneProps for the base fields, then copies the type, text, name, icon and bone.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class TGMessageTrack : TGTrackBase
{
	public TGMessageTrack.MessageType MsgType;

	public string Text = string.Empty;

	public string Name = string.Empty;

	public string Icon = string.Empty;

	public string FollowBone = string.Empty;

	public TGMessageTrack()
	{
	}

	public TGMessageTrack Clone()
	{
		TGMessageTrack tGMessageTrack = new TGMessageTrack();
		this.CloneProps(tGMessageTrack);
		tGMessageTrack.MsgType = this.MsgType;
		tGMessageTrack.Text = this.Text;
		tGMessageTrack.Name = this.Name;
		tGMessageTrack.Icon = this.Icon;
		tGMessageTrack.FollowBone = this.FollowBone;
		return tGMessageTrack;
	}

	public override void End()
	{
		base.End();
		if (this.MsgType == TGMessageTrack.MessageType.Narration)
		{
			TGWndOpenHelper.Instance.HideNarration();
		}
	}

	public override void Start()
	{
		if (this.MsgType == TGMessageTrack.MessageType.Narration)
		{
			TGWndOpenHelper.Instance.ShowNarrationMsg(this.Text, null, true, false);
		}
	}

	public enum MessageType
	{
		Narration,
		Balloon
	}
}
