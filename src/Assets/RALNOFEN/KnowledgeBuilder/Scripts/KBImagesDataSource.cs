/*
 * Builds an index of image files from KnowledgeBuilderLibrary at construction and turns image
 * numbers into sprites. Load walks numbers 0 through ImageCount() inclusive and keeps a record
 * only where the library returns a path, so the numbering can have gaps. ImageRecordAtIndex looks
 * records up by imageNum rather than by list position. SpriteAtIndex loads the sprite for that
 * record, or returns null when the number is unknown.
 */
using RALNOFEN.Localization;
using KnowledgeBuilder;
using System;
using System.Collections.Generic;
using UnityEngine;
using Stimuli.KnowledgeBuilder;

namespace KnowledgeBuilder
{
	public class KBImagesDataSource : KBGeneralTask.DataSource.ITaskDataSource
	{
		List<KBImageRecord> _imageRecords;

		public KBImagesDataSource ()
		{
			Load ();
		}

		public void Load()
		{
			_imageRecords = new List<KBImageRecord> ();
			// The bound is inclusive: a count of 10 checks numbers 0 to 10, eleven in all.
			for (int i = 0, end = KnowledgeBuilderLibrary.ImageCount(); i <= end; ++i)
			{
				var path = KnowledgeBuilderLibrary.FilePathAtIndex(i);
				if (path != null)
				{
					_imageRecords.Add(new KBImageRecord { imageNum = i, fileURL = path });
				}
			}
		}
				
		public Sprite SpriteWithRecord (KBImageRecord record)
		{
			if (record == null)
			{
				return null;
			}

			Debug.Log (record.fileURL);
			return SpriteWithFilePath (record.fileURL);
		}

		public Sprite SpriteAtIndex (int index)
		{
			KBImageRecord record = ImageRecordAtIndex(index);
			return SpriteWithRecord (record);
		}

		Sprite SpriteWithFilePath (string filePath)
		{
			return KnowledgeBuilderLibrary.LoadSprite(filePath);
		}

		public KBImageRecord ImageRecordAtIndex (int index)
		{
			// With records only for numbers 1 and 3, asking for 3 finds list position 1, and
			// asking for 2 gives -1 and then null.
			int foundIndex = _imageRecords.FindIndex(x => x.imageNum == index);

			if (_imageRecords == null)
			{
				return null;
			}

			if (foundIndex < 0)
			{
				return null;
			}

			if(foundIndex >= _imageRecords.Count)
			{
				throw new Exception($"Image Index {foundIndex} is out of bounds. Index size is {_imageRecords.Count}.");
			}

			return _imageRecords[foundIndex];
		}
	}

	public class KBImageRecord : KBGeneralTask.DataSource.ITaskDataSourceRecord
	{
		public int imageNum;

		public string fileURL;
	}
}
