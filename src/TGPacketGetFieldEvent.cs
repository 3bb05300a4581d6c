/*
 * Builds the field-less get_field_event request, and Encrypt is inherited unchanged.
 */
using LitJson;

public class TGPacketGetFieldEvent : TGPacketBase
{
    public TGPacketGetFieldEvent()
    {
        Command = "get_field_event";
    }
}
