/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace Draroro.Sage200.API.Common {
	internal class System {
	}
}
