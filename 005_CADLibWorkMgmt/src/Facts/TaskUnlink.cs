/*
 * Fact removing a task link; its text is the link's own text.
 */
namespace CADLibWorkMgmt.Facts
{
	public class TaskUnlink
	{
		public readonly TaskLink TaskLink;
		
		public TaskUnlink(TaskLink taskLink)
		{
			this.TaskLink = taskLink;
		}

		public override string ToString() 
		{
			return TaskLink.ToString();
		}
	}
}
