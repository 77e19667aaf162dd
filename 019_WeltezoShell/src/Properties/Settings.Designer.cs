namespace Weltezo.Shell.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsd=\"http://www.w" +
            "3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />")]
        public global::System.Collections.Specialized.StringCollection autoStartPrograms {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["autoStartPrograms"]));
            }
            set {
                this["autoStartPrograms"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfTouchScreenInfo xmlns:xsd=\"" +
            "http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-" +
            "instance\">\r\n  <TouchScreenInfo>\r\n    <Guid>4d36e96f-e325-11ce-bfc1-08002be1031" +
            "8</Guid>\r\n    <HardwareId>vid_16fd&amp;pid_5453</HardwareId>\r\n    <DisplayNam" +
            "e>Main Touch Screen</DisplayName>\r\n    <ConfigurationUtilityPath>C:\\Program Fil" +
            "es\\Touchscreen V.1.0.0-USB\\TSUSBCPL.EXE</ConfigurationUtilityPath>\r\n  </TouchScree" +
            "nInfo>\r\n  <TouchScreenInfo>\r\n    <Guid>4d36e96f-e325-11ce-bfc1-08002be10318</Guid>" +
            "\r\n    <HardwareId>vid_14e1&amp;pid_6000</HardwareId>\r\n    <DisplayName>Main Touc" +
            "h Screens</DisplayName>\r\n    <ConfigurationUtilityPath>C:\\Program Files\\PenMount" +
            "\\DMCCtrl.exe</ConfigurationUtilityPath>\r\n  </TouchScreenInfo>\r\n  <TouchScreenInf" +
            "o>\r\n    <Guid>4d36e96f-e325-11ce-bfc1-08002be10318</Guid>\r\n    <HardwareId>vid_" +
            "14e1&amp;pid_6000</HardwareId>\r\n    <DisplayName>Main Touch Screens</DisplayName>" +
            "\r\n    <ConfigurationUtilityPath>C:\\Program Files (x86)\\PenMount\\DMCCtrl.exe</Confi" +
            "gurationUtilityPath>\r\n  </TouchScreenInfo>\r\n  <TouchScreenInfo>\r\n    <Guid>4d36e9" +
            "6f-e325-11ce-bfc1-08002be10318</Guid>\r\n    <HardwareId>vid_0eef</HardwareId>\r\n  " +
            "  <DisplayName>eGalaxTouch Utility</DisplayName>\r\n    <ConfigurationUtilityPath>C" +
            ":\\Program Files\\eGalaxTouch\\eGalaxTouch.exe</ConfigurationUtilityPath>\r\n  </Touch" +
            "ScreenInfo>\r\n  <TouchScreenInfo>\r\n    <Guid>4d36e96f-e325-11ce-bfc1-08002be1031" +
            "8</Guid>\r\n    <HardwareId>vid_0eef</HardwareId>\r\n    <DisplayName>eGalaxTouch U" +
            "tility</DisplayName>\r\n    <ConfigurationUtilityPath>C:\\Program Files (x86)\\eGala" +
            "xTouch\\eGalaxTouch.exe</ConfigurationUtilityPath>\r\n  </TouchScreenInfo>\r\n  <Touch" +
            "ScreenInfo>\r\n    <Guid>4d36e96f-e325-11ce-bfc1-08002be10318</Guid>\r\n    <Hardware" +
            "Id>vid_0eef</HardwareId>\r\n    <DisplayName>Touchkit Utility</DisplayName>\r\n    <" +
            "ConfigurationUtilityPath>C:\\Program Files\\Touchkit\\Touchkit.exe</ConfigurationUtil" +
            "ityPath>\r\n  </TouchScreenInfo>\r\n  <TouchScreenInfo>\r\n    <Guid>4d36e96f-e325-11" +
            "ce-bfc1-08002be10318</Guid>\r\n    <HardwareId>vid_0eef</HardwareId>\r\n    <Display" +
            "Name>Touchkit Utility</DisplayName>\r\n    <ConfigurationUtilityPath>C:\\Program Fil" +
            "es (x86)\\Touchkit\\Touchkit.exe</ConfigurationUtilityPath>\r\n  </TouchScreenInfo>\r\n" +
            "  <TouchScreenInfo>\r\n    <Guid>745a17a0-74d3-11d0-b6fe-00a0c90f57da</Guid>\r\n    <H" +
            "ardwareId>hid_device_up:000d_u:0004</HardwareId>\r\n    <DisplayName>Calibrate Scree" +
            "n</DisplayName>\r\n    <ConfigurationUtilityPath>C:\\Windows\\system32\\tabcal.exe</Conf" +
            "igurationUtilityPath>\r\n    <ConfigurationUtilityArguments>LinCal NoValidate Quiet " +
            "DisplayID={0} XInterval={1} YInterval={2}</ConfigurationUtilityArguments>\r\n  </Touch" +
            "ScreenInfo>\r\n  <TouchScreenInfo>\r\n    <Guid>745a17a0-74d3-11d0-b6fe-00a0c90f57da</G" +
            "uid>\r\n    <HardwareId>vid_0ad9&amp;pid_0400</HardwareId>\r\n    <DisplayName>Calibr" +
            "ate Mini Screen</DisplayName>\r\n    <ConfigurationUtilityPath>C:\\Windows\\system32\\t" +
            "abcal.exe</ConfigurationUtilityPath>\r\n    <ConfigurationUtilityArguments>LinCal No" +
            "Validate Quiet DisplayID=\\\\.\\DISPLAY2 XInterval=680 YInterval=384</Config" +
            "urationUtilityArguments>\r\n  </TouchScreenInfo>\r\n  <TouchScreenInfo>\r\n    <Guid>74" +
            "5a17a0-74d3-11d0-b6fe-00a0c90f57da</Guid>\r\n    <HardwareId>vid_0afa</HardwareId>\r" +
            "\n    <DisplayName>Sensitivity Calibration</DisplayName>\r\n    <Configuration" +
            "UtilityPath>C:\\Program Files\\TPOffset\\Run.vbs</ConfigurationUtilityPath>\r\n  </Touc" +
            "hScreenInfo>\r\n  <TouchScreenInfo>\r\n    <Guid>745a17a0-74d3-11d0-b6fe-00a0c90f57da</" +
            "Guid>\r\n    <HardwareId>vid_0afa</HardwareId>\r\n    <DisplayName>Sensitivity Calibr" +
            "ation</DisplayName>\r\n    <ConfigurationUtilityPath>C:\\Program Files (x86)\\TPOffset\\" +
            "Run.vbs</ConfigurationUtilityPath>\r\n  </TouchScreenInfo>\r\n  <TouchScreenInfo>\r\n   " +
            " <Guid>745a17a0-74d3-11d0-b6fe-00a0c90f57da</Guid>\r\n    <HardwareId>hid_device_up:0" +
            "00d_u:0004</HardwareId>\r\n    <DisplayName>Windows Touch Settings</DisplayName>\r\n    " +
            "<ConfigurationUtilityPath>C:\\Windows\\system32\\TabletPC.cpl</ConfigurationUtilityPat" +
            "h>\r\n    <ConfigurationUtilityArguments>@1</ConfigurationUtilityArguments>\r\n  </Touc" +
            "hScreenInfo>\r\n</ArrayOfTouchScreenInfo>")]
        public global::Weltezo.Shell.TouchScreenInfoList touchScreenInfo {
            get {
                return ((global::Weltezo.Shell.TouchScreenInfoList)(this["touchScreenInfo"]));
            }
            set {
                this["touchScreenInfo"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfProgramDefinition xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <ProgramDefinition>
    <Name>Titan</Name>
    <Key>Software\Weltezo\Titan\Versions</Key>
    <RegistryView>Registry64</RegistryView>
    <Filename>Titan.exe</Filename>
    <Mode>Diamond4Vision</Mode>
    <MsiUpgradeCode>48cfe912-5bb0-468f-afe8-9008b135d4e1</MsiUpgradeCode>
    <MsiComponentGuid>68d21d39-4cce-4a34-8bd9-448a99ab5d3d</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Titan</Name>
    <Key>Software\Weltezo\Titan\Versions</Key>
    <RegistryView>Registry64</RegistryView>
    <Filename>Titan.exe</Filename>
    <Mode>Diamond4Elite</Mode>
    <MsiUpgradeCode>48cfe912-5bb0-468f-afe8-9008b135d4e1</MsiUpgradeCode>
    <MsiComponentGuid>68d21d39-4cce-4a34-8bd9-448a99ab5d3d</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Pearl Expert</Name>
    <Key>Software\Weltezo\TitanPearlExpert\Versions</Key>
    <Filename>Pearl Expert Professional.exe</Filename>
    <Mode>TitanPearlExpert</Mode>
    <MsiUpgradeCode>0c2b08cd-c076-4db8-8f38-e5f76129bf03</MsiUpgradeCode>
    <MsiComponentGuid>9155fd24-408b-4709-b08e-adb2ea14e234</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Pearl Expert Classic</Name>
    <Key>SOFTWARE\Weltezo\PearlExpert\Paths</Key>
    <Value>InstallPath</Value>
    <Filename>PearlExpert.exe</Filename>
    <Mode>PearlExpert</Mode>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Tiger Touch</Name>
    <Key>Software\Weltezo\TigerTouch\Versions</Key>
    <Filename>TigerTouch.exe</Filename>
    <Mode>TigerTouch</Mode>
    <MsiUpgradeCode>bc2004f0-89af-45b2-9f70-b1758aa8e3a8</MsiUpgradeCode>
    <MsiComponentGuid>9155fd24-408b-4709-b08e-adb2ea14e234</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Sapphire Touch</Name>
    <Key>Software\Weltezo\SapphireTouch\Versions</Key>
    <Filename>SapphireTouch.exe</Filename>
    <Mode>Sapphire</Mode>
    <MsiUpgradeCode>a4be2879-47ea-49d8-8037-42ff7fce3bf9</MsiUpgradeCode>
    <MsiComponentGuid>9155fd24-408b-4709-b08e-adb2ea14e234</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Quartz</Name>
    <Key>Software\Weltezo\Quartz\Versions</Key>
    <Filename>Quartz.exe</Filename>
    <Mode>Quartz</Mode>
    <MsiUpgradeCode>61323b42-e779-4145-8145-9b5d989d8a77</MsiUpgradeCode>
    <MsiComponentGuid>3c296ad4-cbd7-46b3-ae4c-82a324e2df09</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Arena</Name>
    <Key>Software\Weltezo\Arena\Versions</Key>
    <Filename>Arena.exe</Filename>
    <Mode>Arena</Mode>
    <MsiUpgradeCode>bc2004f0-89af-45b2-9f70-b1758aa8e3a8</MsiUpgradeCode>
    <MsiComponentGuid>9155fd24-408b-4709-b08e-adb2ea14e234</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <DisplayName>TitanNet Processor</DisplayName>
    <Name>TitanNet</Name>
    <Key>Software\Weltezo\TitanNet\Versions</Key>
    <Filename>TitanNet.exe</Filename>
    <Mode>TitanNet</Mode>
    <MsiUpgradeCode>696c00d9-c9e3-48d4-a967-50ab328c63af</MsiUpgradeCode>
    <MsiComponentGuid>f126d5d5-02c0-4c37-b2df-96f16b82d00d</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <DisplayName>Console Mode</DisplayName>
    <Name>Titan Server</Name>
    <Key>Software\Weltezo\TitanServer\Versions</Key>
    <Filename>TitanServer.exe</Filename>
    <Mode>ServerNode</Mode>
  </ProgramDefinition>
  <ProgramDefinition>
    <DisplayName>Diamond 9</DisplayName>
    <Name>Diamond</Name>
    <Key>Software\Weltezo\Diamond\Versions</Key>
    <Filename>Diamond.exe</Filename>
    <Mode>Diamond9</Mode>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Diamond 7</Name>
    <Key>Software\Weltezo\Diamond7\Versions</Key>
    <Filename>Diamond7.exe</Filename>
    <Mode>Diamond7</Mode>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Obvolin USB</Name>
    <Key>SOFTWARE\Weltezo\Desk\FactorySettings</Key>
    <Value>BaseDir</Value>
    <Filename>ObvolinUsb.exe</Filename>
    <Mode>None</Mode>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>USB Expert</Name>
    <Key>SOFTWARE\Weltezo\UsbExpert</Key>
    <Value>InstallPath</Value>
    <Filename>UsbExpertConsole.exe</Filename>
    <ServiceName>Weltezo Expert Usb</ServiceName>
    <Mode>None</Mode>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Matrix</Name>
    <Key>SOFTWARE\Weltezo\Matrix</Key>
    <Value>InstallPath</Value>
    <Filename>Matrix.exe</Filename>
    <Mode>None</Mode>
    <AdditionalProgram>true</AdditionalProgram>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Personality Builder</Name>
    <Key>Software\Weltezo\Personality Builder</Key>
    <Value>InstallPath</Value>
    <Filename>Personality Builder.exe</Filename>
    <Mode>None</Mode>
    <AdditionalProgram>true</AdditionalProgram>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Virtual Panel</Name>
    <Key>SOFTWARE\Weltezo\VirtualPanel</Key>
    <Value>InstallPath</Value>
    <Filename>VirtualPanel.exe</Filename>
    <Mode>None</Mode>
    <AdditionalProgram>true</AdditionalProgram>
    <MsiUpgradeCode>bbf4ffcf-1ba0-4d53-b63e-2d99836f1d51</MsiUpgradeCode>
    <MsiComponentGuid>829903f6-f45d-49f8-9035-33d2f8ddd351</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Titan Remote</Name>
    <Key>SOFTWARE\Weltezo\TitanRemote</Key>
    <Value>InstallPath</Value>
    <Filename>bin\Weltezo.ObvolinTalk.RemoteInterface.dll</Filename>
    <Mode>None</Mode>
  </ProgramDefinition>
  <ProgramDefinition>
    <DisplayName>CITP</DisplayName>
    <Name>Weltezo CITP</Name>
    <Key>Software\Weltezo\CITP\Versions</Key>
    <RegistryView>Registry64</RegistryView>
    <Filename>CitpService.exe</Filename>
    <ServiceName>Weltezo CITP</ServiceName>
    <Mode>None</Mode>
    <MsiUpgradeCode>037841dd-57a3-41a6-8e77-b66191dc8674</MsiUpgradeCode>
    <MsiComponentGuid>f87469f6-57c4-4521-b91e-47acb8e6fbab</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <DisplayName>WebAPI</DisplayName>
    <Name>Weltezo WebAPI</Name>
    <Key>Software\Weltezo\WebAPI\Versions</Key>
    <RegistryView>Registry64</RegistryView>
    <Filename>WebAPIService.exe</Filename>
    <ServiceName>Weltezo WebAPI</ServiceName>
    <Mode>None</Mode>
    <MsiUpgradeCode>696c00d9-c9e3-48d4-a967-50ab328c63af</MsiUpgradeCode>
    <MsiComponentGuid>2306f05b-fa48-4c00-95d5-1ef7e5fec64a</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <DisplayName>ACN Gateway</DisplayName>
    <Name>Weltezo ACN Gateway</Name>
    <Key>SYSTEM\CurrentControlSet\Services\Weltezo ACN Gateway</Key>
    <Value>ImagePath</Value>
    <ServiceName>Weltezo ACN Gateway</ServiceName>
    <Mode>None</Mode>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>ShowSafe Screen Controller</Name>
    <Filename>C:\Program Files\Weltezo\ShowSafe Screen Controller\Weltezo.ShowSafe.ControllerService.exe</Filename>
    <ServiceName>Weltezo ShowSafe Screen Controller</ServiceName>
    <Mode>None</Mode>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Visualiser</Name>
    <Key>SOFTWARE\Weltezo\Visualiser</Key>
    <Value>BaseDir</Value>
    <Filename>vis.exe</Filename>
    <Mode>None</Mode>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Log Collector</Name>
    <Key>Software\Weltezo\Shell\Programs\Log Collector</Key>
    <Value>File</Value>
    <Mode>None</Mode>
    <AdditionalProgram>true</AdditionalProgram>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Log Viewer Pro</Name>
    <Filename>LogViewerPro.exe</Filename>
    <Mode>None</Mode>
    <AdditionalProgram>true</AdditionalProgram>
    <MsiUpgradeCode>b513b6dd-9ef8-4815-8f4c-d7666e178a74</MsiUpgradeCode>
    <MsiComponentGuid>398dfafc-d89a-4b65-b94f-84123c279dd4</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Ai</Name>
    <Key>Software\Weltezo\Ai\Versions</Key>
    <Value>Path</Value>
    <RegistryView>Registry64</RegistryView>
    <Mode>MediaEngine</Mode>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Authenticator</Name>
    <Filename>%WINDIR%\Authenticator.exe</Filename>
    <Mode>None</Mode>
    <AdditionalProgram>true</AdditionalProgram>
    <MsiUpgradeCode>ea2e9256-a4fe-4e8a-a33b-abe6582ef8be</MsiUpgradeCode>
    <MsiComponentGuid>52f3810f-ccdb-455d-afff-2fad3d5f10ff</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Pro DJ Link Bridge</Name>
    <Key>SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\PRO DJ LINK Bridge_is1</Key>
    <Value>InstallLocation</Value>
    <Filename>PRO DJ LINK Bridge.exe</Filename>
    <Mode>None</Mode>
    <AdditionalProgram>true</AdditionalProgram>
    <SupportsAutoStart>true</SupportsAutoStart>
    <FollowsVersionFormat>false</FollowsVersionFormat>
  </ProgramDefinition>
  <ProgramDefinition>
    <DisplayName>Assign Touch</DisplayName>
    <Name>AssignTouch</Name>
    <Filename>%WINDIR%\AssignTouch.exe</Filename>
    <Mode>None</Mode>
    <FollowsVersionFormat>false</FollowsVersionFormat>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Weltezo Manual</Name>
    <Key>SOFTWARE\Weltezo\Manual</Key>
    <Value>InstallLocation</Value>
    <RegistryView>Default</RegistryView>
    <Filename>Weltezo Manual.exe</Filename>
    <Mode>None</Mode>
    <FollowsVersionFormat>false</FollowsVersionFormat>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Titan HealthCheck</Name>
    <Filename>%WINDIR%\TitanHealthCheck.exe</Filename>
    <Mode>None</Mode>
    <AdditionalProgram>true</AdditionalProgram>
    <MsiUpgradeCode>ba0b98a2-4441-4e8e-ac45-e2431b65c6f0</MsiUpgradeCode>
    <MsiComponentGuid>084a6606-2d06-43ff-96f2-5a377cefbcd7</MsiComponentGuid>
  </ProgramDefinition>
  <ProgramDefinition>
    <Name>Prism Zero</Name>
    <Mode>PrismZero</Mode>
    <MsiUpgradeCode>be80afb0-2733-468b-b995-e4e7ffdff472</MsiUpgradeCode>
    <MsiComponentGuid>df7e943b-d690-4e88-a3c2-d96f9b5708bb</MsiComponentGuid>
  </ProgramDefinition>
</ArrayOfProgramDefinition>")]
        public global::Weltezo.Shell.ProgramDefinitionList programList {
            get {
                return ((global::Weltezo.Shell.ProgramDefinitionList)(this["programList"]));
            }
            set {
                this["programList"] = value;
            }
        }
    }
}
