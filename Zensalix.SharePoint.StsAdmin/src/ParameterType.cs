/*
 * Three kinds a command parameter can be: a flag, optional, or required.
 */
namespace Zensalix.SharePoint.StsAdmin
{
	public enum ParameterType
	{
		Flag,
		Optional,
		Required,
	}
}
