/*
 * Parameterless factory delegate whose every call returns an IJsonWrapper.
 */
namespace LitJson
{
	public delegate IJsonWrapper WrapperFactory();
}
