// Stand-in for the host's type library GrinderLib: the progress interface that the host hands
// to the add-in, with the members that the add-in calls.
namespace GrinderLib
{
	public interface IGrinderProgress
	{
		// 1 means cancel.
		int IsCancel();

		void NoteTotalSize(int size);

		void NoteProcessed(int size);

		void Done(int result);
	}
}
