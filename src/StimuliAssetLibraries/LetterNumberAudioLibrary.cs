/*
 * Downloads, checks and loads spoken letter and number recordings, stored as one wav file per
 * character in a male or a female folder under a module data directory. DownloadLetterNumberAudio
 * must have filled that directory before anything can load, and GetLetterNumberAudioAvailable
 * probes it. GetLetterNumberTrack builds a path from the character and gender, loads the wave
 * file, then standardizes its RMS, applies a Hann window and centers it. A missing or unloadable
 * file yields null instead of an exception.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Windowing;
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace Stimuli.LetterNumber
{
	public static class LetterNumberLibrary
	{
		private const string BASE_ADDRESS = "https://assets.example/PART/Modules";
		private const int MONO_SILENT_SAMPLES = 1024;
		/// <summary>
		/// Ramp length in seconds, converted to samples before being passed to Window; at 44100 Hz,
		/// (int)(0.02 * 44100) = 882 samples.
		/// </summary>
		private const float WINDOW_DURATION = 0.02f;

		#region CHANGABLE VARIABLES
		
		//name of the directory where the audio files can be found
		private static string letterNumberModuleDirectory;
		/// <summary>
		/// Resolved on first use and then cached for the rest of the run.
		/// </summary>
		private static string LetterNumberModuleDirectory => letterNumberModuleDirectory ?? (letterNumberModuleDirectory = DataManagement.PathForDataSubDirectory(new[] { "Modules", "LetterNumberAudio"}));
		private const string LetterNumberMaleDirectory = "Male_Audio";
		private const string LetterNumberFemaleDirectory = "Female_Audio";
		#endregion

		public static IBGCStream GetLetterNumberTrack(char letterNumberIndex, LetterNumberGender audioGender, bool usedAudioGender = false) 
		{
			return GetPreparedData(letterNumberIndex, audioGender, usedAudioGender);
		}



		public static async Task DownloadLetterNumberAudio()
		{
			//load zip down from server
			string archiveName = Path.Combine( LetterNumberModuleDirectory, "LetterNumberAudio.zip" );
			if ( File.Exists( archiveName ) )
			{
				File.Delete( archiveName );
			}

			if ( !Directory.Exists( LetterNumberModuleDirectory ) )
			{
				Directory.CreateDirectory( LetterNumberModuleDirectory );
			}
			else if ( Directory.GetFiles( LetterNumberModuleDirectory ).Length != 0 )
			{
				// Reached only when the directory already has top-level files, so a directory
				// holding only subfolders is reused as it is. Otherwise everything is wiped so
				// stale files cannot mix with the new archive's contents.
				Directory.Delete( LetterNumberModuleDirectory, true );
				Directory.CreateDirectory( LetterNumberModuleDirectory );
			}
			
			Uri dataPath = new Uri( $"{BASE_ADDRESS}/LetterNumberAudio.zip" );
			
			// Any failure while downloading, writing or unpacking deletes both the archive and the
			// whole module directory, so a half-unpacked set is not left for the availability
			// check to find. If one of those deletes fails itself, it is only logged. The original
			// error is then rethrown as the inner exception.
			try
			{
				using ( var client = new HttpClient() )
				using ( var response = await client.GetAsync( RALNOFEN.Web.Web.Resolve( dataPath ) ) )
				{
					if ( !response.IsSuccessStatusCode )
						throw new WebException( $"Failed to retrieve DichoticSentences resource: {response}" );
					using ( var fileStream = new FileStream( archiveName, FileMode.Create ) )
					await response.Content.CopyToAsync( fileStream );
				}

				if ( !File.Exists( archiveName ) )
				{
					throw new FileNotFoundException( "Downloaded DichoticSentences archive appears to not exist." );
				}

				if ( !Zip.DecompressFile( archiveName, LetterNumberModuleDirectory ) )
				{
					throw new Exception( $"Unable to unarchive asset: {archiveName}" );
				}
				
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

				if ( Directory.Exists( LetterNumberModuleDirectory ) )
				{
					try
					{ 
						Directory.Delete( LetterNumberModuleDirectory, true );
					}
					catch ( Exception e2 )
					{
						Debug.LogException( e2 );
					}
				}
				
				throw new Exception( "Failed to acquire DichoticSentences stimuli", e );
			}
		}
		
		public static bool GetLetterNumberAudioAvailable(LetterNumberGender audioGender)
		{
			switch (audioGender)
			{
				case LetterNumberGender.Male:
					// Availability is judged only by whether 1.wav exists for that gender; no
					// other character is checked.
					return File.Exists(Path.Combine( LetterNumberModuleDirectory, LetterNumberMaleDirectory, $"1.wav" ));
				case LetterNumberGender.Female:
					return File.Exists( Path.Combine( LetterNumberModuleDirectory, LetterNumberFemaleDirectory, $"1.wav" ) );
				default:
					Debug.LogError($"Unknown gender: {audioGender}. Switching to male audio.");
					return GetLetterNumberAudioAvailable(LetterNumberGender.Male);
			}
		}
		
		// Returns the path to a given stimuli file, falling back to the male audio for unknown genders
		private static string LetterNumberFilePath(char letterOrNumber, LetterNumberGender audioGender)
		{
			try
			{
				switch (audioGender)
				{
					case LetterNumberGender.Male:
						return Directory
							.EnumerateFiles( Path.Combine( LetterNumberModuleDirectory, LetterNumberMaleDirectory ),
								$"{letterOrNumber}.wav" ).ToString();
					case LetterNumberGender.Female:
						return Directory
							.EnumerateFiles( Path.Combine( LetterNumberModuleDirectory, LetterNumberFemaleDirectory ),
								$"{letterOrNumber}.wav" ).ToString();
					default:
						Debug.LogError($"Unknown gender: {audioGender}. Swtiching to male audio.");
						// An unknown gender recurses once with Male, which is a handled case, so
						// the recursion ends there.
						return LetterNumberFilePath(letterOrNumber, LetterNumberGender.Male);
				}
			}
			catch
			{
			}
			return null;
		}

		private static IBGCStream GetPreparedData( char letterNumberIndex, LetterNumberGender audioGender, bool usedAudioGender )
		{
			string filePath = LetterNumberFilePath(letterNumberIndex, audioGender);
			if (string.IsNullOrEmpty(filePath))
			{
				return null;
			}

			// The load path is rebuilt here from the gender, and every value other than Male maps
			// to the female folder.
			var loadResult = WaveEncoding.LoadRALNOFENStream(Path.Combine( LetterNumberModuleDirectory, 
				audioGender == LetterNumberGender.Male ? LetterNumberMaleDirectory : LetterNumberFemaleDirectory, $"{letterNumberIndex}.wav" ), out IBGCStream stream);
			if ( loadResult == false )
			{
				return null;
			}
			
			return stream.StandardizeRMS( StreamOperations.DefaultRMS ).Window( Function.Hann, (int) (WINDOW_DURATION * stream.SamplingRate) ).Center( MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES );

		}
	}
}
