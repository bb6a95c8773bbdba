/*
 * Sets up a task whose only step is a HelloProcess. The task has a fixed name and does no work
 * before or after its steps run.
 */
using System.Collections;
using Tvsu.Engine.Process;

namespace Tvsu.Engine.Task
{
    public class HelloTask : Task
    {
        private const string NAME = "HelloTask";

        public HelloTask()
        {
            ProcessList = new ArrayList();
            ProcessList.Add(new HelloProcess());
        }

        public override string Name
        {
            get
            {
                return NAME;
            }
        }

        public override void PreTask()
        {
        }

        public override void PostTask()
        {
        }
    }
}
