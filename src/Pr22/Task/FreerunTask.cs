namespace Pr22.Task
{
    public class FreerunTask
    {
        /// <summary>
        /// Zero until a factory sets the mask.
        /// </summary>
        internal int task=0;
  
        /// <summary>
        /// Instances can only be made through the static factories.
        /// </summary>
        private FreerunTask()
        {

        }

        /// <summary>
        /// It returns this so that each factory is a single expression.
        /// </summary>
        private FreerunTask SetTask(int task)
        {
            this.task=task;
            return this;
        }

		/// <summary>
		/// Evaluates live detection masks</summary>
		public static FreerunTask LiveStream()
        {
            // Each call returns a new instance with a fixed mask value.
            return new FreerunTask().SetTask(5742248);
        }

		/// <summary>
		/// Combines all available masks of the device during a preview
		/// </summary>
		public static FreerunTask Detection()
        {
            return new FreerunTask().SetTask(14581447);
        }
    }
}
