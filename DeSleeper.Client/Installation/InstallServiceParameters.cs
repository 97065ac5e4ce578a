using System.Windows;

namespace DeSleeper.Client.Installation
{
    /// <summary>
    /// Command parameter for installing and uninstalling the service, from ServicePage's fields:
    /// the targets, the local service address, the mesh to join, and whether the service is
    /// installed here.
    /// </summary>
    public class InstallServiceParameters : Freezable
    {
        public static readonly DependencyProperty RemoteTargetsProperty = DependencyProperty.Register("RemoteTargets", typeof (string), typeof (InstallServiceParameters));
        public static readonly DependencyProperty SuppressCheckForDotNetProperty = DependencyProperty.Register("SuppressCheckForDotNet", typeof (bool), typeof (InstallServiceParameters));
        public static readonly DependencyProperty LocalUriProperty = DependencyProperty.Register("LocalUri", typeof (string), typeof (InstallServiceParameters));
        public static readonly DependencyProperty MeshUriProperty = DependencyProperty.Register("MeshUri", typeof (string), typeof (InstallServiceParameters));
        public static readonly DependencyProperty RegisterWithMeshProperty = DependencyProperty.Register("RegisterWithMesh", typeof (bool), typeof (InstallServiceParameters));
        public static readonly DependencyProperty IsInstalledProperty = DependencyProperty.Register("IsInstalled", typeof (bool), typeof (InstallServiceParameters));

        public string RemoteTargets
        {
            get { return (string) GetValue(RemoteTargetsProperty); }
            set { SetValue(RemoteTargetsProperty, value); }
        }

        public bool SuppressCheckForDotNet
        {
            get { return (bool) GetValue(SuppressCheckForDotNetProperty); }
            set { SetValue(SuppressCheckForDotNetProperty, value); }
        }

        /// <summary>
        /// The address of the service here, passed to its installer as LocalAddress.
        /// </summary>
        public string LocalUri
        {
            get { return (string) GetValue(LocalUriProperty); }
            set { SetValue(LocalUriProperty, value); }
        }

        /// <summary>
        /// The mesh address, passed to the installer as PeerAddress when RegisterWithMesh is set.
        /// </summary>
        public string MeshUri
        {
            get { return (string) GetValue(MeshUriProperty); }
            set { SetValue(MeshUriProperty, value); }
        }

        public bool RegisterWithMesh
        {
            get { return (bool) GetValue(RegisterWithMeshProperty); }
            set { SetValue(RegisterWithMeshProperty, value); }
        }

        public bool IsInstalled
        {
            get { return (bool) GetValue(IsInstalledProperty); }
            set { SetValue(IsInstalledProperty, value); }
        }

        public InstallTargets InstallTargets
        {
            get { return new InstallTargets(RemoteTargets, SuppressCheckForDotNet); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new InstallServiceParameters();
        }
    }
}
