/*
 * Declares three named choices: Null, Create and Fail.
 */
namespace GalbeRio.Lib3
{
	internal enum XmlFindOption
	{
		Null,
		Create,
		Fail
	}
}
