// The client's older files name the framework's namespaces (Torritix.Obviria.*) under their former root "Asimov"
// (e.g. Asimov.Logger.ILog, Asimov.Update.OperationProgress), as 013's Bradbury operations do with their AsimovX
// aliases: one alias lets both generations name the same namespaces.
global using Asimov = Torritix.Obviria;

// App.SetupServiceConfiguration gives Client.cfg to the client's preferences as ClientCfg, which the view models
// read as RALTARIOCfg: one class under both names.
global using ClientCfg = Torritix.App.Core.Configuration.RALTARIOCfg;

// ToastResultViewModel reaches the instance handler as ServiceAccessor.InstanceHandler from Torritix.App.Core.
global using ServiceAccessor = Torritix.App.Core.ServiceAccessor;

// The apply request (UpdatesApplyRequest) of the update contract, which the update view model names unqualified.
global using Torritix.Obviria.Update.Operations.Requests;
