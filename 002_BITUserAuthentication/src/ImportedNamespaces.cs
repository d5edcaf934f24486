// FrmLogin.cs imports these namespaces; nothing it uses is declared in them.
namespace DigitalSignDSTU { }
namespace AdaptLib { }
