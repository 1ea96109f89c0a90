/*
 * Lets the user pick scan targets: the domains of an Active Directory forest, an Azure AD tenant,
 * or both. Forests are read through the Get-ADForest cmdlet on a pool thread, first the local one
 * when the page initializes, then any forest chosen through Select. Every domain found becomes a
 * checked node. The tenant fields are checked for emptiness, and Connect tests them. Next is
 * enabled by at least one checked domain or a connected tenant. It then sends the loaded forest,
 * its checked domains and, only when connected, the tenant data to ConnectionService.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Navigation;
using SecurityAssessmentTool.Helpers;
using MessageBoxCommon = SecurityAssessmentTool.Controls.MessageBoxCommon;
using Solbetec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using System.Windows.Media;

namespace SecurityAssessmentTool.ViewModel
{
    /// <summary>
    /// POCO view model of the targets page: an AD forest with its domains and/or an Azure AD tenant.
    /// Instances must come from Create().
    /// </summary>
    [POCOViewModel]
    public class TopologyViewModel : PageViewModel, INavigationSupportNext, INavigationSupportPrevious
    {
        /// <summary>
        /// A plain class: setting IsChecked on a node raises nothing, which is why whole lists are
        /// assigned to Domains.
        /// </summary>
        public class DomainNode
        {
            public string Name { get; set; }
            public bool IsChecked { get; set; }
        }

        /// <summary>
        /// The forest whose domains Domains now lists, or null after a failed load. Next sends this
        /// rather than SelectedForest, so a name typed into the box but not loaded is never sent.
        /// </summary>
        private string loadedForest;
        /// <summary>
        /// The last connection Connect tried, kept even when it failed. Next reads its TenantName
        /// and PermissionsList only while IsTenantConnected holds.
        /// </summary>
        private AADConnection aadConnection;

        /// <summary>
        /// Protected, so instances come from Create. There ViewModelSource builds the subclass that
        /// makes the virtual properties raise change notifications and call the On...Changed
        /// methods.
        /// </summary>
        protected TopologyViewModel() : base(PageType.Topology)
        {
        }

        public static TopologyViewModel Create()
        {
            return ViewModelSource.Create(() => new TopologyViewModel());
        }

        /// <summary>
        /// Holds just the one loaded forest. It is replaced on each successful load and left as it
        /// is on a failed one.
        /// </summary>
        public virtual List<string> Forests { get; set; }
        public virtual string SelectedForest { get; set; }
        /// <summary>
        /// Starts empty, so GetSelectedNodesCount and CanNext work before the first load ends.
        /// </summary>
        public virtual List<DomainNode> Domains { get; set; } = new List<DomainNode>();
        /// <summary>
        /// Set only by LoadForest and SelectAll, from GetSelectedNodesCount.
        /// </summary>
        public virtual int TotalSelectedDomainsCount { get; set; }
        public virtual bool IsLoading { get; set; }
        public virtual string StatusText { get; set; }

        public virtual bool IsAzureSelected { get; set; }
        public virtual bool IsConnecting { get; set; }
        /// <summary>
        /// Set by Connect and cleared by any edit of the three tenant fields. Together with
        /// IsAzureSelected, it decides whether Next sends tenant data.
        /// </summary>
        public virtual bool IsTenantConnected { get; set; }

        public virtual string TenantId { get; set; }
        public virtual string TenantAppId { get; set; }
        public virtual string TenantAppSecret { get; set; }

        /// <summary>
        /// Only null or empty counts as missing. No format is checked, so a single space passes.
        /// </summary>
        public bool IsTenantIdNotValid => string.IsNullOrEmpty(TenantId);
        public bool IsTenantAppIdNotValid => string.IsNullOrEmpty(TenantAppId);
        public bool IsTenantAppSecretNotValid => string.IsNullOrEmpty(TenantAppSecret);

        public virtual bool TenantIdDisplayErrorMesage { get; set; }
        public virtual bool TenantAppIdDisplayErrorMesage { get; set; }
        public virtual bool TenantAppSecretDisplayErrorMesage { get; set; }

        public virtual string TenantIdErrorMessage { get; set; }
        public virtual string TenantAppIdErrorMessage { get; set; }
        public virtual string TenantAppSecretErrorMessage { get; set; }

        public virtual Brush TenantIdBrush { get; set; }
        public virtual Brush TenantAppIdBrush { get; set; }
        public virtual Brush TenantAppSecretBrush { get; set; }

        /// <summary>
        /// Null means no error. An empty TenantId gives the message here and a red brush below, and
        /// "x" gives null for both.
        /// </summary>
        public string GetTenantIdErrorMessage() { return IsTenantIdNotValid ? "Tenant ID is required" : null; }
        public string GetTenantAppIdErrorMessage() { return IsTenantAppIdNotValid ? "Application ID is required" : null; }
        public string GetTenantAppSecretErrorMessage() { return IsTenantAppSecretNotValid ? "Application secret is required" : null; }

        public Brush GetTenantIdBrushColor() { return IsTenantIdNotValid ? Brushes.Red : null; }
        public Brush GetTenantAppIdBrushColor() { return IsTenantAppIdNotValid ? Brushes.Red : null; }
        public Brush GetTenantAppSecretBrushColor() { return IsTenantAppSecretNotValid ? Brushes.Red : null; }

        /// <summary>
        /// Reads a forest through the AD cmdlets (this machine's forest when forestName is empty).
        /// Returns its name; domains gets the DNS names of its domains.
        /// </summary>
        public static string DiscoverForest(string forestName, out List<string> domains)
        {
            // A non-terminating cmdlet error leaves the result empty and goes to Streams.Error. A
            // terminating one throws from Invoke to the caller.
            using (PowerShell powerShell = PowerShell.Create().AddCommand("Get-ADForest"))
            {
                if (!string.IsNullOrEmpty(forestName))
                {
                    powerShell.AddParameter("Identity", forestName);
                }

                // The first error text, or a fixed text when there is none, becomes the exception
                // message, which LoadForest shows in StatusText.
                PSObject forest = powerShell.Invoke().FirstOrDefault()
                    ?? throw new InvalidOperationException(powerShell.Streams.Error.FirstOrDefault()?.ToString() ?? "No forest found.");
                // ConvertTo turns the Domains property value into strings, so two domains give a
                // two-item list.
                domains = LanguagePrimitives.ConvertTo<string[]>(forest.Properties["Domains"].Value).ToList();
                return forest.Properties["Name"].Value.ToString();
            }
        }

        public override int GetSelectedNodesCount()
        {
            return Domains.Count(d => d.IsChecked);
        }

        /// <summary>
        /// Loads the domains of the forest chosen or typed in the forest box.
        /// </summary>
        public Task Select()
        {
            // Runs on a pool thread so the cmdlet call does not block the UI. The Task is returned
            // for the caller to await or track.
            return Task.Run(() => LoadForest(SelectedForest));
        }

        /// <summary>
        /// For the "Select all" check box: checks or unchecks every domain as AllSelectedCheckbox now
        /// says. The nodes raise no change notification, so they are replaced.
        /// </summary>
        public void SelectAll()
        {
            // The == true comparison means any value other than true unchecks every node.
            Domains = Domains.Select(d => new DomainNode { Name = d.Name, IsChecked = AllSelectedCheckbox == true }).ToList();
            TotalSelectedDomainsCount = GetSelectedNodesCount();
        }

        public bool CanConnect()
        {
            // Gates only the Connect command: Azure must be selected and all three fields
            // non-empty.
            return IsAzureSelected && !IsTenantIdNotValid && !IsTenantAppIdNotValid && !IsTenantAppSecretNotValid;
        }

        /// <summary>
        /// Signs in off the UI thread, then shows the result.
        /// </summary>
        public async Task Connect()
        {
            // Stays true while the test runs, so the view can show progress.
            IsConnecting = true;
            var connection = new AADConnection(TenantId, TenantAppId, TenantAppSecret);
            // The test runs on a pool thread. An exception from it propagates out of Connect
            // before the lines below run.
            IsTenantConnected = await Task.Run(() => connection.TestConnectionToAAD());
            IsConnecting = false;
            aadConnection = connection;

            if (IsTenantConnected)
            {
                MessageBoxService.ShowDialog("Connected to the Azure AD tenant " + connection.TenantName + ".", "CONNECTED", MessageBoxCommon.MessageBoxType.Information);
            }
            else
            {
                MessageBoxService.ShowDialog("Could not connect to the Azure AD tenant. Check the tenant ID, application ID and application secret.", "CONNECTION FAILED", MessageBoxCommon.MessageBoxType.Error);
            }
        }

        // A changed field no longer matches the tenant that was connected.
        protected void OnTenantIdChanged() { IsTenantConnected = false; }
        protected void OnTenantAppIdChanged() { IsTenantConnected = false; }
        protected void OnTenantAppSecretChanged() { IsTenantConnected = false; }

        public void Back()
        {
            GoToPrevPage();
        }

        public bool CanBack()
        {
            // Back is always allowed, even while a forest loads or a connection is being tested.
            return true;
        }

        public bool CanNext()
        {
            // Either target is enough. No checked domain but a connected tenant with Azure
            // selected enables Next, and so does one checked domain without Azure.
            return GetSelectedNodesCount() > 0 || (IsAzureSelected && IsTenantConnected);
        }

        /// <summary>
        /// Hands the chosen targets to ConnectionService. A target not chosen is cleared: a null forest
        /// means no AD scan, a null tenant ID no Azure AD scan.
        /// </summary>
        public void Next()
        {
            var selectedDomains = Domains.Where(d => d.IsChecked).Select(d => d.Name).ToList();
            Logger.TraceInfo("Selected forest: " + loadedForest + ", domains: " + string.Join(", ", selectedDomains));
            // With no domain checked, the forest is sent as null even when one was loaded.
            ConnectionService.UpdateSelectedForestName(selectedDomains.Count > 0 ? loadedForest : null);
            ConnectionService.UpdateSelectedDomains(selectedDomains);

            // Computed once, so all five tenant values are sent or cleared together.
            var tenantConnected = IsAzureSelected && IsTenantConnected;
            ConnectionService.UpdateTenantId(tenantConnected ? TenantId : null);
            // aadConnection is dereferenced only when connected, and Connect has set it by then.
            ConnectionService.UpdateTenantName(tenantConnected ? aadConnection.TenantName : null);
            ConnectionService.UpdateTenantAppId(tenantConnected ? TenantAppId : null);
            ConnectionService.UpdateTenantAppSecret(tenantConnected ? TenantAppSecret : null);
            ConnectionService.UpdateAppPermissions(tenantConnected ? aadConnection.PermissionsList : null);
            GoToNextPage();
        }

        protected override void Initialize()
        {
            Logger.TraceInfo("Initialize Topology view");
            // Saved tenant credentials are read only when the configuration allows it. Otherwise
            // the three fields start empty and must be typed in.
            if (ConfigurationService.IsAzureCredentialsFileAllowed)
            {
                ConnectionService.ReadTenantDataIfExists();
                TenantId = ConnectionService.GetTenantId();
                TenantAppId = ConnectionService.GetTenantAppId();
                TenantAppSecret = ConnectionService.GetTenantAppSecret();
            }

            // Not awaited: the page shows at once and fills in as the local forest loads.
            // LoadForest catches its own errors.
            Task.Run(() => LoadForest(null));
        }

        private void LoadForest(string forestName)
        {
            IsLoading = true;
            // Clears the previous error before the new attempt.
            StatusText = null;
            try
            {
                loadedForest = DiscoverForest(forestName, out List<string> domains);
                Forests = new List<string> { loadedForest };
                SelectedForest = loadedForest;
                // Every discovered domain starts checked, so a successful load alone enables Next.
                Domains = domains.Select(d => new DomainNode { Name = d, IsChecked = true }).ToList();
            }
            catch (Exception ex)
            {
                Logger.TraceError("Failed to read the Active Directory forest", ex);
                // Cleared, so Next never sends a forest whose domains are no longer listed.
                loadedForest = null;
                StatusText = ex.Message;
                // Emptied rather than kept, so the count below becomes 0 and CanNext depends on
                // the tenant alone.
                Domains = new List<DomainNode>();
            }

            // Runs after either branch: three domains found give 3, and a failure gives 0.
            TotalSelectedDomainsCount = GetSelectedNodesCount();
            IsLoading = false;
        }
    }
}
