using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using RALNOFEN.IO;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RALNOFEN.IO.Compression;

namespace Stimuli.ER40
{
    /// <summary>
    /// Downloads and loads the ER40 face images, stored per emotion as "&lt;Emotion&gt;
    /// &lt;n&gt;.png" with n starting at 1.
    /// </summary>
    public static class ER40Library
    {
        private const string BASE_ADDRESS = "https://assets.example/PART/Modules";
        //The total number of stimuli images
        private const int MAX_STIMULI_INDEX = 12;

        //name of the directory where the pictures can be found
        private static string er40ModuleDirectory = null;
        /// <summary>
        /// Resolved on first use and cached afterwards.
        /// </summary>
        private static string ER40ModuleDirectory => er40ModuleDirectory ?? (er40ModuleDirectory = DataManagement.PathForDataSubDirectory(new[] { "Modules", "ER40Stimuli"}));
        
        //names of directories stimuli files can be placed in
        private static string ER40HappyDirectory = "Happy";
        private static string ER40SadDirectory = "Sad";
        private static string ER40AngryDirectory = "Angry";
        private static string ER40FearfulDirectory = "Fearful";
        private static string ER40NeutralDirectory = "Neutral";

        
        
        //this dictionary links the set-maker emotion enum to the directory it corresponds to
        private readonly static Dictionary<ER40SetMaker.Emotion, string> emotionToDirectoryDictionary = new Dictionary<ER40SetMaker.Emotion, string>()
        {
            { ER40SetMaker.Emotion.Happy, ER40HappyDirectory },
            { ER40SetMaker.Emotion.Sad, ER40SadDirectory },
            { ER40SetMaker.Emotion.Angry, ER40AngryDirectory },
            { ER40SetMaker.Emotion.Fearful, ER40FearfulDirectory},
            { ER40SetMaker.Emotion.Neutral, ER40NeutralDirectory}

        };

        public static Sprite[] GetER40Stimuli( ER40SetMaker.Emotion emotion )
        {
            return GetPreparedData( emotion );
        }

        public static async Task DownloadER40Stimuli()
		{
			//load zip down from server
			string archiveName = Path.Combine( ER40ModuleDirectory, "ER40Stimuli.zip" );
			// The archive lives inside the module directory and is removed before that directory
			// is checked.
			if ( File.Exists( archiveName ) )
			{
				File.Delete( archiveName );
			}

			if ( !Directory.Exists( ER40ModuleDirectory ) )
			{
				Directory.CreateDirectory( ER40ModuleDirectory );
			}
			else if ( Directory.GetFiles( ER40ModuleDirectory ).Length != 0 )
			{
				// A directory that holds top-level files is wiped and recreated, so extraction
				// starts from an empty directory.
				Directory.Delete( ER40ModuleDirectory, true );
				Directory.CreateDirectory( ER40ModuleDirectory );
			}
			
			Uri dataPath = new Uri( $"{BASE_ADDRESS}/ER40Stimuli.zip" );
			
			try
			{
				using ( var client = new HttpClient() )
				using ( var response = await client.GetAsync( RALNOFEN.Web.Web.Resolve( dataPath ) ) )
				{
					if ( !response.IsSuccessStatusCode )
						throw new WebException( $"Failed to retrieve ER40 resource: {response}" );
					using ( var fileStream = new FileStream( archiveName, FileMode.Create ) )
						await response.Content.CopyToAsync( fileStream );
				}

				if ( !File.Exists( archiveName ) )
				{
					throw new FileNotFoundException( "Downloaded ER40 archive appears to not exist." );
				}

				if ( !Zip.DecompressFile( archiveName, ER40ModuleDirectory ) )
				{
					throw new Exception( $"Unable to unarchive asset: {archiveName}" );
				}
				
				// After a successful extraction only the extracted folders remain.
				File.Delete( archiveName );
			}
			catch ( Exception e )
			{
				// Garbage Collection
				if ( File.Exists( archiveName ) )
				{
					try
					{
						File.Delete( archiveName );
					}
					catch ( Exception e2 )
					{
						Debug.LogException( e2 );
					}
				}

				// On any failure the whole module directory is removed, so GetStimuliAvailable
				// reports false instead of finding a partial extraction. Cleanup errors are only
				// logged.
				if ( Directory.Exists( ER40ModuleDirectory ) )
				{
					try
					{ 
						Directory.Delete( ER40ModuleDirectory, true );
					}
					catch ( Exception e2 )
					{
						Debug.LogException( e2 );
					}
				}
				
				// The original failure is kept as the inner exception.
				throw new Exception( "Failed to acquire ER40 stimuli", e );
			}
		}
		
		/// <summary>
		/// Availability is judged from one file only, Happy 1.png.
		/// </summary>
		public static bool GetStimuliAvailable()
		{
			return File.Exists(Path.Combine( ER40ModuleDirectory, ER40HappyDirectory, $"Happy 1.png" ));
		}
		
        // Returns the path to a given stimuli file, or null if it can't be built
        private static string ER40FilePath(ER40SetMaker.Emotion emotion, int fileIndex)
        {
            try
            {
                // An emotion missing from the dictionary throws KeyNotFoundException, which the
                // catch turns into null.
                return Path.Combine( ER40ModuleDirectory, emotionToDirectoryDictionary[emotion], $"{emotion}" + " " + $"{fileIndex}" + ".png" ).ToString();
            }
            catch { }
            return null;
        }
        
        
        //loads a sprite from a given file path
        public static Sprite LoadSprite(string FilePath)
        {
            Texture2D SpriteTexture = null;

            //if the texture exists in the persistent path
            if (File.Exists(FilePath))
            {
                //load it, and create a sprite from it
                byte[] fileData = File.ReadAllBytes(FilePath);
                // This is a 2x2 placeholder that LoadImage resizes to the decoded image.
                SpriteTexture = new Texture2D(2, 2);
                if (! ImageConversion.LoadImage(SpriteTexture, fileData))
                {
                    return null;
                }

            }

            if (SpriteTexture == null)
            {
                return null;
            }

            // The pivot is the bottom-left corner, with 100 pixels per unit, no extrusion and a
            // full-rect mesh.
            return UnityEngine.Sprite.Create(SpriteTexture, new Rect(0, 0, SpriteTexture.width, SpriteTexture.height), new Vector2(0, 0), 100, 0, SpriteMeshType.FullRect);
        }

        
        //presents the stimuli from the image directory from first to last
        private static Sprite[] GetPreparedData( ER40SetMaker.Emotion emotion )
        {
            // Holds at most 12 images per emotion.
            Sprite[] stimuliData = new Sprite[MAX_STIMULI_INDEX];

            for (int j = 0; j < MAX_STIMULI_INDEX; j++)
            {
                // Get the path
                string curPath = ER40FilePath(emotion, j + 1);

                //if the path doesn't exist, shorten the array and return it
                if (!File.Exists(curPath))
                {
                    Array.Resize(ref stimuliData, j);
                    return stimuliData;
                }

                // Otherwise load the new element
                stimuliData[j] = LoadSprite(curPath);
            }

            return stimuliData;
        }
    }
}
