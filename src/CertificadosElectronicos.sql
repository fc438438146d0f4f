CREATE TABLE CertificadosElectronicos (
   EmpresaId bigint NOT NULL,
   CertificadoThumbPrint varchar(200) NOT NULL,
   CertificadoActivo smallint NOT NULL,
   CertificadoEmpresa smallint NULL,
   CertificadoFechaInicio date NOT NULL,
   CertificadoFechaFin date NOT NULL,
   PRIMARY KEY (EmpresaId, CertificadoThumbPrint)
);
