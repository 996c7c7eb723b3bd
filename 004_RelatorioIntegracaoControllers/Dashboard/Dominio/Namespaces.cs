// Namespaces that the controllers import and take no type from.
namespace Dashboard.Dominio.Entities { }
namespace Dashboard.Dominio.Enums { }
namespace Dashboard.Dominio.ViewModel.ItemClick { }
namespace Dashboard.Dominio.Servicos.Relatorios.CMMIIntegracao { }
