/*
 * Settings read by KBDataSource: the cache and URL of the question file, an optional loading
 * panel, and stage values.
 */
using UnityEngine;
using UnityEngine.UI;

namespace KnowledgeBuilder
{
	public class KBDataSourceConfig : KBGeneralTask.DataSource.ITaskDataSourceConfig
	{
        public DownloadCache downloadCache;

        public int trials;

        public int trialSets;

        public double passThreshold;
        
        public double failThreshold;

		public string fileURL;

		public KBDataLoaderViewElements viewElements;

	}
}
