/*
 * Declares an empty class in this namespace that has no members.
 */
namespace AssemblyCSharp {
    public class UIManagement2 {

    }
}
