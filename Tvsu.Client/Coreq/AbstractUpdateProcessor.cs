/*
 * Base for update-list processors: ProcessUpdates throws NullReferenceException on a null array,
 * otherwise passes it to the subclass's ProcessUpdatesImplementation and returns that result
 * unchanged.
 */
using System;
using Tvsu.Beans;

namespace Tvsu.Coreq
{
	public abstract class AbstractUpdateProcessor
	{

        protected abstract Update[] ProcessUpdatesImplementation(Update[] updates);
        private void ValidateArguments(Update[] updates)
        {
            if (updates == null)
            {
                throw new NullReferenceException("Updates cannot be null");
            }
        }

        public Update[] ProcessUpdates(Update[] updates)
        {
            ValidateArguments(updates);
            return ProcessUpdatesImplementation(updates);
        }
    }
}
