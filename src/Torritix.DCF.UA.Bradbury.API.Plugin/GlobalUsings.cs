// Asimov is the former name of the Torritix.Obviria namespaces; the plugin's proxy still names types by it.
global using Asimov = Torritix.Obviria;
