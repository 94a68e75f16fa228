using System.Collections.Generic;

namespace UtilsStandard
{
	/// <summary>
	/// Bounded queue: writing past MaxElem drops the oldest entry. A MaxElem of zero or less means
	/// no limit.
	/// </summary>
	public class Fifo<T>
	{
		private List<T> buff;

		private int fMaxElem;
		public Fifo(int maxElem)
		{
			this.buff = new List<T>(maxElem > 0 ? maxElem : 0);

			fMaxElem = maxElem;
		}

		public int MaxElem
		{
			get
			{
				return this.fMaxElem;
			}
		}

		/// <summary>
		/// Schreiben in die Fifo.
		/// </summary>
		/// <param name="obj">Das ist das zu schreibende Objekt.</param>
		/// <returns>Funktion liefert false zurück falls etwas aus der Schlange gefallen ist.</returns>
		public virtual bool Write(T obj)
		{
			// Stays true unless an entry had to be dropped to make room.
			bool blRes = true;

			// Objekt an das Ende der Liste hinzufügen.
			this.buff.Add(obj);

			// Objekte am Anfang der Liste aus der Schlange (rausgehen) fallen lassen falls zu viele drin sind.
			if (fMaxElem > 0 && this.buff.Count > fMaxElem)
			{
				// überflüssiges Objekt ist raus gegangen bzw. hat die Schlange verlassen.
				this.buff.RemoveAt(0);

				// False means the oldest entry was lost, not that this write failed.
				blRes = false; // ist die Schlange voll ?
			}

			return blRes;
		}

		/// <summary>
		/// Die ganze Schlange löschen.
		/// </summary>
		public void Clear()
		{
			this.buff.Clear();
		}

		/// <summary>
		/// Lesen ein Objekt aus der Schlange.
		/// </summary>
		/// <param name="obj">Das ist das zu lesende Objekt.</param>
		/// <returns>Funktion liefert false zurück falls die Schlange leer ist.</returns>
		public virtual bool Read(out T obj)
		{
			// On an empty queue, obj is left as default(T) and false is returned.
			bool blRes = this.GetCount() > 0;

			// Vorbelegen.
			obj = default(T);

			if (blRes)
			{
				// erstes Objekt in der Fifo holen.
				obj = this.buff[0];

				// erstes Objekt in der Fifo löschen.
				this.buff.RemoveAt(0);
			}

			return blRes;
		}

		/// <summary>
		/// Anzahl der Objekte in der Fifo zurückliefern.
		/// </summary>
		/// <returns>Wie viele Objekte sind in der Fifo.</returns>
		public int GetCount()
		{
			return this.buff.Count;
		}
	}

	public class Fifo : Fifo<object>
	{
		public Fifo(int maxElem)
			: base(maxElem)
		{
		}
	}
}
