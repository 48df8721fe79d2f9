/*
 * Keeps one JSON file per model type, named after the type's short name and stored in the folder
 * the model reports, and reads it either straight from disk or through the process-wide
 * MemoryCache. LäsIn creates the file from a new model when it is absent and otherwise
 * deserializes it. LäsInCacheat wraps LäsIn and keeps the result under the type name until the
 * file changes or goes unused for 12 hours. Spara writes the JSON, tries to grant everyone modify
 * rights, and removes the cache entry so the next cached read goes back to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Caching;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Web;

using Draravo.Helpers.Models;

using Newtonsoft.Json.Linq;

namespace Draravo.Helpers
{
	/// <summary>
	/// new() is required because the reads, Spara and the path property all create a Tmodel, and
	/// IFilobjekt supplies its folder.
	/// </summary>
	public static class FilobjektHelpers<Tmodel>
		where Tmodel : class, IFilobjekt, new()
	{
		private static readonly MemoryCache _cache = MemoryCache.Default;

		public static event EventHandler FysiskFilinläsningGjord = (e, h) => { };
		public static event EventHandler InläsningGjordFrånCachen = (e, h) => { };

		public static Tmodel LäsIn()
		{
			Tmodel filobjektet;

			if(!File.Exists(FilnamnMedKomplettFysiskSökväg))
			{
				// A missing file is created by saving a new default model, so the first read both
				// writes and returns it.
				filobjektet = Spara(null);
			}
			else
			{
				//# Deserialisera på samma sätt som Spara() serialiserade.
				filobjektet = JsonNETHelpers.Deserialisera<Tmodel>(File.ReadAllText(FilnamnMedKomplettFysiskSökväg));
			}

			// Raised on both branches, including when the file was just created.
			FysiskFilinläsningGjord?.Invoke(null, EventArgs.Empty);
			return filobjektet;
		}

		public static Tmodel LäsInCacheat()
		{
			// The cast gives null both on a miss and when something else is stored under this key,
			// and either case reads from disk.
			Tmodel filobjektet = _cache[_cacheEntryName()] as Tmodel;

			if(filobjektet == null)
			{
				filobjektet = LäsIn();

				// No absolute expiry, only a 12-hour sliding window, plus the file change monitor
				// added below.
				var policy = new CacheItemPolicy
				{
					AbsoluteExpiration = ObjectCache.InfiniteAbsoluteExpiration
					, SlidingExpiration = TimeSpan.FromHours(12)
					, Priority = CacheItemPriority.Default
					, UpdateCallback = _cachedEntryUpdatedCallback
				};

				//# Expire cache entry if the file changes.
				//?? HostFileChangeMonitor funkar bara på fysiska filer.
				policy.ChangeMonitors.Add(new HostFileChangeMonitor(new List<string> { FilnamnMedKomplettFysiskSökväg }));

				//# Lägg till objektet i cachen.
				_cache.Set(_cacheEntryName(), filobjektet, policy);
			}
			else
			{
				// Raised only on a hit; a miss raises FysiskFilinläsningGjord through LäsIn
				// instead.
				InläsningGjordFrånCachen?.Invoke(null, EventArgs.Empty);
			}

			return filobjektet;
		}

		public static Tmodel Spara(Tmodel objekt)
		{
			if(objekt == null)
			{
				// A null argument is replaced by a new default Tmodel, which is what gets written
				// and returned.
				objekt = new Tmodel();
			}

			//# Om sökvägen inte finns sedan tidigare så skapas den av applikationen.
			Directory.CreateDirectory(KomplettFysiskSökvägMedAvslutandeBackslash);
			// Directory.CreateDirectory above runs first, so the write can succeed when the folder
			// did not exist yet.
			File.WriteAllText(FilnamnMedKomplettFysiskSökväg, JsonNETHelpers.Serialisera(objekt, true));

			// Any exception while granting rights is swallowed, so the saved file stays and the
			// cache is still invalidated.
			try
			{
				//# Ge gruppen "Alla" ändringsrättigheter.
				var _dirInfo = new DirectoryInfo(FilnamnMedKomplettFysiskSökväg);
				var dirsec = _dirInfo.GetAccessControl();
				dirsec.AddAccessRule(new FileSystemAccessRule(
						new SecurityIdentifier(WellKnownSidType.WorldSid, null)//# Anyone/Everyone/Alla
						, FileSystemRights.Modify
						, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit
						, PropagationFlags.NoPropagateInherit
						, AccessControlType.Allow
					)
				);
				_dirInfo.SetAccessControl(dirsec);
			}
			catch
			{ }

			// After this, the next LäsInCacheat rereads the file just written.
			InvalideraCacheningen();
			return objekt;
		}



		public static string KomplettFysiskSökvägMedAvslutandeBackslash
		{
			get
			{
				// A new Tmodel is built on every read just to ask its path, so
				// FilnamnMedKomplettFysiskSökväg builds two.
				var _modellen = new Tmodel();

				string _sökvägen = _modellen.FilensFysiskaSökväg;

				if(_sökvägen == null)
				{
					// A null model path also makes the full file name null.
					return null;
				}

				//# Expandera eventuella miljövariabler i relativa sökvägar.
				_sökvägen = Environment.ExpandEnvironmentVariables(_sökvägen);

				//# Om sökvägen är RELATIV så kombineras den med applikationens rotmapp.
				if(_sökvägen.Length < 3 || !(_sökvägen[1] == ':' && _sökvägen[2] == '\\'))
				{
					// Only a drive letter, colon and backslash at the start count as absolute; for
					// example, "App_Data" is joined to the application base folder, while
					// "C:\Data" is kept as it is.
					_sökvägen = string.Format("{0}\\{1}", _applikationensRotmapp(), _sökvägen);
				}

				//# Lägg på avslutande '\' om den saknas.
				_sökvägen += _sökvägen.EndsWith("\\", StringComparison.Ordinal) ? "" : "\\";

				// Always ends with a backslash, for example "C:\Data" becomes "C:\Data\".
				return _sökvägen;
			}
		}



		public static string FilnamnMedKomplettFysiskSökväg => KomplettFysiskSökvägMedAvslutandeBackslash == null ? null : string.Format("{0}{1}", KomplettFysiskSökvägMedAvslutandeBackslash, _filnamn());

		private static string _applikationensRotmapp() => AppDomain.CurrentDomain.BaseDirectory;

		private static string _cacheEntryName() => string.Format("{0}", typeof(Tmodel).Name);

		private static string _filnamn() => string.Format("{0}.json", typeof(Tmodel).Name);

		private static void _cachedEntryUpdatedCallback(CacheEntryUpdateArguments arguments)
		{
		}

		public static void InvalideraCacheningen()
		{
			_cache.Remove(_cacheEntryName());
		}
	}
}
