// Asimov is the former name of the Torritix.Obviria namespaces; the module's older files still name types by it
// (e.g. Asimov.Verification.HashType), as the client and the Bradbury plugin do.
global using Asimov = Torritix.Obviria;

// The operation requests (OperationRequest, UpdatesApplyRequest, DriverRestoreRequest) of the update contract, which
// the operations name unqualified.
global using Torritix.Obviria.Update.Operations.Requests;
