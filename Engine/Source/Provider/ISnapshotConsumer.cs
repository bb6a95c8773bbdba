/*
 * Receives progress reports naming a section, a status code and a percentage.
 */
using System;

namespace Source.Provider
{
    public interface ISnapshotConsumer
	{
		bool Report(String section, int status, int percent);
	}
}
