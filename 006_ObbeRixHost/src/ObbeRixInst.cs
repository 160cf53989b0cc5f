/*
 * Registers the executable as the automatically started service VeWebService under the LocalSystem
 * account, with display name Verba Web Service.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace ObbeRixHost {
 /// <summary>
 /// RunInstaller(true) lets installation tools such as installutil discover and run this installer.
 /// </summary>
 [RunInstaller(true)]
 public class ObbeRixInst : Installer{ 
  private ServiceInstaller serviceInstaller1;
  private ServiceProcessInstaller serviceProcessInstaller1;

  protected override void Dispose(bool disposing) {
   if (disposing && (components != null)) {
    components.Dispose();
   }
   base.Dispose(disposing);
  }
  private void InitializeComponent() {
   serviceInstaller1 = new ServiceInstaller();
   serviceProcessInstaller1 = new ServiceProcessInstaller();
   serviceInstaller1.DisplayName = "Verba Web Service";
   serviceInstaller1.ServiceName = "VeWebService";
   serviceInstaller1.StartType = ServiceStartMode.Automatic;
   serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
   serviceProcessInstaller1.Password = null;
   serviceProcessInstaller1.Username = null;
   this.Installers.AddRange(new Installer[] { serviceInstaller1, serviceProcessInstaller1 });
  }
  private System.ComponentModel.IContainer components = null;
  #region Constructor
  public ObbeRixInst() {
   InitializeComponent();
  }
  #endregion
 }
}
