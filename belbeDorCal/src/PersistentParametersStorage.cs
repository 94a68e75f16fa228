using System;
using System.IO;
using UtilsStandard;
using System.Windows;
using System.Linq;
using UserControlsLib;
using WPF_Helper;

namespace belbeDorCal {
	/// <summary>Contains all code to store and retrieve the application data</summary>
	public class PersistentParametersStorage {
		/// <summary>GUID to be used if filename is needed. Do not change because it's used for the persistent path</summary>
		public static readonly Guid GuidForFilename = Guid.Parse("C6BFC24E-498B-4169-963D-23B17F76BD87");

		ViewModel vm;
		public PersistentParametersStorage(ViewModel vm) {
			this.vm = vm;
		}
		///<summary>Path of PersPars XML</summary>
		public static string GetPath() {
			AssemblyInformation AssInfo = new AssemblyInformation();
			return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
				"\\" + AssInfo.AssemblyCompany +
				"\\" + AssInfo.AssemblyTitle +
				"\\" + GuidForFilename.ToString() + ".xml";
		}
		
		///<summary>Save PersPars to XML</summary>
		public void SaveToXML() {
			try{
				var usbA = vm.UsbAdapterSelected;
				// The selected adapter is stored as an empty string when nothing is selected.
				vm.PersPars.UsbAdapterSerNum = (usbA==null)?(string.Empty):(usbA.Sernum);
				Directory.CreateDirectory(Path.GetDirectoryName(GetPath()));
				DataStorageSimple.StoreObjToXML(GetPath(), vm.PersPars);
			} catch (Exception ex) {
				// The error popup is shown only for a single running instance.
				if (App.GetInstanceCount() == 1) {
					PopupWindow pw = new PopupWindow(App.GetCurrent().MainWindow);
					pw.ShowMessageDialog(InfoKind.Error, String.Format(WpfHelper.FindTextRes("TbErrSaveConf"), ex.Message));
				}
			}
		}
		
		///<summary>Load PersPars from XML, in Case keep defaults</summary>
		public void LoadFromXml() {
			try {
				// On a missing or unreadable file the exception is swallowed and PersPars keeps
				// its current value.
				PersistentParameters obj = (PersistentParameters)DataStorageSimple.ReadObjFromXML(GetPath(), typeof(PersistentParameters));
				vm.PersPars = obj;
			} catch {}
		}
	}
}
