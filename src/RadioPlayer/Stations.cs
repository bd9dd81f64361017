/*
 * Keeps the station list in an XML file. It reads the records sorted by Order, appends new records
 * numbered after the highest Order, and saves after creating the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalbeRio.Lib3;

namespace RadioPlayer
{
	/// <summary>
	/// The station list, stored in RadioPlayer/stations.xml under the user's application data.
	/// </summary>
	internal class Stations
	{
		private XmlFile _file;

		public Stations()
		{
			var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RadioPlayer");
			this._file = new XmlFile(Path.Combine(folder, "stations.xml"), "stations");
		}

		public IEnumerable<Station> GetStations()
		{
			return this._file.Records("station").Select(r => new Station(r)).OrderBy(s => s.Order).ToList();
		}

		public Station Add()
		{
			// The new order is the highest existing order plus one, or 1 when the list is empty;
			// orders 1 and 2 give 3.
			var order = this.GetStations().Select(s => s.Order).DefaultIfEmpty(0).Max() + 1;
			var station = new Station(this._file.Add("station"));
			station.Order = order;
			return station;
		}

		public void Save()
		{
			// Creating the folder first lets the first save succeed when the folder is not there
			// yet.
			Directory.CreateDirectory(Path.GetDirectoryName(this._file.FileName));
			this._file.Save();
		}
	}
}
